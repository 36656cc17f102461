/*
 * Shows one tile per conversation, using each conversation's newest message and listing tiles
 * newest first. Begin loads every stored message into allMessages. Deleting a conversation or
 * receiving new messages edits that list, rebuilds the tiles through groupMessages, then fires the
 * scroll view's Init event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

public class ConversationIndex : ScratchBehaviour
{
	public iGUIScrollView scrollView;
	public MessageTile messageTilePrefab;
	
	List<ConversationMessage> allMessages;
	
	bool requiresRefresh = false;

	public override void Begin(object args)
	{
		Root.changePanelButtonState(Root.PanelButtonState.ActionEnabled, Root.PanelAction.Custom);

		if (scrollView == null) return;
		
		title = "Messages.PageName";

		allMessages = ConversationMessage.getAll();
		groupMessages();
	}
	
	private void groupMessages()
	{
		// Picks the newest message of each conversation. For conversation 5 with messages at
		// timestamps 10 and 30 and conversation 7 with one at 20, it yields the 30 and 20
		// messages, which the next step orders 30 then 20.
		var newest_groups = from m in allMessages
			group m by m.conversation_id into g
				select g.ToList().OrderBy(m => m.timestamp).Reverse().First();

		var sortedMessages = newest_groups.OrderBy(m => m.timestamp).Reverse().ToList();
		
		foreach (var lm in sortedMessages) {
			// Each tile's message carries every message of its conversation, itself included.
			lm.siblingMessages = allMessages.Where(m => m.conversation_id == lm.conversation_id).ToList();
		}
		
		scrollView.setTileList<ConversationMessage>(sortedMessages, messageTilePrefab, null, false);
	}

	public void onConversationDeleted(int id)
	{
		WWWForm data = new WWWForm();
		data.AddField("conversation_id", id);
		StartCoroutine(Router.genericRoute("conversation/unsubscribe/", data));
		
		// Stored records go first, then the in-memory list is filtered, so the regrouped tiles no
		// longer include this conversation.
		allMessages.Where(m => m.conversation_id == id).ToArray().delete();
		allMessages = allMessages.Where(m => m.conversation_id != id).ToList();

		groupMessages();

		scrollView.triggerEvent("Init");

		// The global refresh waits for LateUpdate, which runs it once and clears the flag.
		requiresRefresh = true;
	}

	public override void onPlusButtonClicked()
	{
		Root.loadContentPanel("messages/conversation-view", new ConversationView.Args() {
			isNewMessage = true
		});
	}
	
	protected override ConversationMessage[] onRetrieveNewMessages(ConversationMessage[] newMessages)
	{
		newMessages = base.onRetrieveNewMessages(newMessages);
		
		if (newMessages == null || newMessages.Length == 0) return newMessages;
		
		allMessages.AddRange(newMessages);

		groupMessages();

		scrollView.triggerEvent("Init");
		
		return newMessages;
	}
	
	void Update()
	{
		if (scrollView == null) return;
		scrollView.smartRender<ConversationMessage>();
	}
	
	void LateUpdate()
	{
		if (requiresRefresh) {
			requiresRefresh = false;
			ScratchBehaviour.refresh();
		}
	}
}
