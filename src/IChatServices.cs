using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteTix
{
	/// <summary>
	/// Chat contract: connect and disconnect, send, join or leave rooms and groups, receive
	/// messages through OnMessageReceivedAsync, and get a pair of profiles' group identifier or
	/// history.
	/// </summary>
	public interface IChatServices
	{
		Task ConnectAsync ();

		Task DisconnectAsync ();

		Task SendAsync (ChatMessage message);

		Task JoinRoomAsync (string roomName);

		Task LeaveRoomAsync (string roomName);

		event EventHandler<ChatMessage> OnMessageReceivedAsync;

		Task JoinGroupsAsync ();

		Task<string> GetChatGroupIdentifierAsync (int profile1Id, int profile2Id);

		Task<List<ChatMessage>> GetGroupChatAsync (int profile1Id, int profile2Id);
	}
}
