using iGUI;
using UnityEngine;

/// <summary>
/// Row of the conversation list: the newest message of a conversation with its sender and time;
/// tapping it opens the conversation, its delete button leaves it.
/// </summary>
public class MessageTile : ListBoxPrefabTile
{
	public iGUILabel lblName;
	public iGUILabel lblMessage;
	public iGUILabel lblTime;
	public iGUIButton btnButton;
	public iGUIButton btnDelete;

	public ConversationMessage message;

	protected override void Begin(object[] args)
	{
		message = (ConversationMessage)entity;
		lblName.label.text = message.getUser(user => lblName.label.text = user.full_name).full_name;
		lblMessage.label.text = message.message;
		lblTime.label.text = message.pretty_time;

		btnButton.clickCallback = delegate(iGUIElement e) {
			Root.loadContentPanel("messages/conversation-view", new ConversationView.Args { conversation = message });
		};

		btnDelete.clickCallback = delegate(iGUIElement e) {
			((ConversationIndex)ScratchBehaviour.scratchInstance).onConversationDeleted(message.conversation_id ?? message.id.Value);
		};
	}

	public override void onRecycle(BaseEntity entity)
	{
		base.onRecycle(entity);
		Begin(new object[1]);
	}
}
