/*
 * Shows one conversation screen. Begin reads the Args, or falls back to a new message when none
 * are given, and fills the recipient label and the message list sorted by time. For a new message
 * it also lists the linked users with check boxes. A fresh ConversationMessage is bound to the
 * reply box, and sending validates it, inserts it locally flagged for forward sync and pushes it
 * to the server. A reply in an open conversation is shown at once; the first message of a new one
 * opens the conversation list after the server answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

/// <summary>
/// One conversation: a new one (choose the linked users it goes to, or the teams it was opened
/// for) or an open one (its messages in order, and a reply).
/// </summary>
public class ConversationView : ScratchBehaviour
{
	public class Args
	{
		public bool isNewMessage { get; set; }
		public List<Team> recievedTeams { get; set; }
		public ConversationMessage conversation { get; set; }
	}

	public iGUIScrollView scrollView;
	public CheckBoxTileUser userTilePrefab;
	public iGUIContainer cntMessages;
	public iGUILabel lblTo;
	public iGUITextarea txtMessage;
	public iGUIButton btnSend;

	private Args viewArgs;
	private ConversationMessage newMessage;
	private List<ConversationMessage> messages = new List<ConversationMessage>();

	public override void Begin(object args)
	{
		// Root.goBack passes no args.
		viewArgs = (args as Args) ?? new Args { isNewMessage = true };
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
		title = "Messages.PageName";

		newMessage = new ConversationMessage();
		txtMessage.bind(newMessage, "message");
		btnSend.clickCallback = onSendButtonClicked;

		if (viewArgs.recievedTeams != null)
			lblTo.label.text = string.Join(", ", viewArgs.recievedTeams.Select(t => t.name).ToArray());

		if (viewArgs.conversation != null)
		{
			// Sorted oldest first, so each new message appended later lands at the bottom in time
			// order.
			messages = viewArgs.conversation.siblingMessages.OrderBy(m => m.timestamp).ToList();
			showMessages();
		}

		if (viewArgs.isNewMessage)
		{
			// Only users with is_linked equal to 1 are offered, in full-name order.
			List<User> users = BaseEntity.selectAll<User>().Where(u => u.is_linked == 1).OrderBy(u => u.full_name).ToList();
			scrollView.setTileList(users, userTilePrefab);
			scrollView.triggerEvent("Init");
		}
		refresh();
	}

	private int? conversationId
	{
		// A thread is identified by conversation_id, or by the message's own id when that is null;
		// with no conversation in the args the result is null, which the send handler takes as
		// starting a new conversation.
		get { return viewArgs.conversation == null ? null : (viewArgs.conversation.conversation_id ?? viewArgs.conversation.id); }
	}

	private void showMessages()
	{
		// The labels are rebuilt from scratch on every call, so the screen always mirrors the
		// messages list in its current order.
		cntMessages.removeAll();
		foreach (ConversationMessage m in messages)
		{
			iGUILabel label = cntMessages.addElement<iGUILabel>();
			label.label.text = m.getUser(null).full_name + " (" + m.pretty_time + "): " + m.message;
		}
	}

	private void onSendButtonClicked(iGUIElement caller)
	{
		ValidatedForm form = new ValidatedForm();
		form.add("message", newMessage.message, ValidatedForm.ValidationType.NotNullOrEmpty, txtMessage);
		if (!form.isValid())
		{
			ValidatedForm.showFormErrors(form);
			return;
		}

		newMessage.conversation_id = conversationId;
		newMessage.user_id = User.currentUserId;
		// Unsynced, it holds the local clock time, as pretty_time reads it; the server's time replaces it once synced.
		newMessage.timestamp = Utilities.dateToTimestamp(DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc));
		newMessage.is_read = 1;
		newMessage.requires_forward_sync = 1;
		if (viewArgs.isNewMessage)
			newMessage.invitees = CheckBoxTile<User>.getSelectedEntities(scrollView).Select(u => u.id.Value).Distinct().ToList();
		if (viewArgs.recievedTeams != null)
			newMessage.teams = viewArgs.recievedTeams.Select(t => t.id.Value).ToList();
		newMessage.insert();

		if (conversationId == null)
		{
			// The list opens once the server has answered, so it reads the conversation's id.
			newMessage.onForwardSyncSuccess += (entity) => Root.loadContentPanel("messages/index", true);
			newMessage.forwardSync();
			return;
		}
		newMessage.forwardSync();

		// For an open conversation the reply is shown without waiting for the server, and a fresh
		// message is bound so the next reply cannot overwrite the one just sent.
		messages.Add(newMessage);
		showMessages();
		newMessage = new ConversationMessage();
		txtMessage.bind(newMessage, "message");
		txtMessage.setValue(string.Empty);
		refresh();
	}

	protected override ConversationMessage[] onRetrieveNewMessages(ConversationMessage[] newMessages)
	{
		newMessages = base.onRetrieveNewMessages(newMessages);
		if (conversationId == null) return newMessages;

		// Messages from the current user are skipped because the send handler has already appended
		// them; messages for other conversations are skipped too.
		messages.AddRange(newMessages.Where(m => m.conversation_id == conversationId && m.user_id != User.currentUserId));
		showMessages();
		return newMessages;
	}
}
