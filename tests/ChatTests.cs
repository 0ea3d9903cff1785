/*
 * Drives a chat view model for profile 1 against the in-process service, with a second
 * ChatServices client joined as profile 2. It checks that the stored history loads, that sent
 * messages reach both sides and are stored, and that disconnecting stops live delivery to the view
 * model while the service keeps delivering to the other client.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TorteTix.Tests
{
	public class ChatTests
	{
		[Fact]
		public void Chat_ShowsTheHistory_SendsAndReceivesLive()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				h.Start();
				var chat = new ChatViewModel(2);
				// Executing this command loads the stored history, which arrives asynchronously,
				// so the next line polls for it.
				chat.SetChatGroupIdentifierCommand.Execute(null);
				Harness.Until(() => chat.Messages.Count == 2);
				Assert.Equal(new[] { ("Daniel Brook", true), ("Peter Vale", false) }, chat.Messages.Select(m => (m.Name, m.IsMine)));

				var peter = new ChatServices();
				var received = new List<ChatMessage>();
				peter.OnMessageReceivedAsync += (s, m) => { lock (received) received.Add(m); };
				peter.ConnectAsync().Wait();
				// Room "1_2" is the same identifier the messages below carry, which lets this
				// second client receive what the view model sends.
				peter.JoinRoomAsync("1_2").Wait();

				chat.ChatMessage.Message = "See you at 8";
				chat.SendMessageCommand.Execute(null);
				Harness.Until(() => chat.Messages.Count == 3 && received.Count == 1);
				Assert.Equal(("Daniel", "See you at 8", true), (chat.Messages[2].Name, chat.Messages[2].Message, chat.Messages[2].IsMine));
				Assert.Equal((1, "Daniel"), (received[0].SenderId, received[0].Sender.FirstName));
				Assert.Equal(string.Empty, chat.ChatMessage.Message);

				peter.SendAsync(new ChatMessage { SenderId = 2, RecipientId = 1, Message = "Great", ChatGroupIdentitfier = "1_2" }).Wait();
				Harness.Until(() => chat.Messages.Count == 4);
				Assert.Equal(("Peter", false), (chat.Messages[3].Name, chat.Messages[3].IsMine));
				// Four stored messages: the two from the history plus the one each side sent.
				Assert.Equal(4, h.Data.ChatMessages.Count);

				chat.DisconnectCommand.Execute(null);
				Harness.Until(() => !chat.IsBusy);
				peter.SendAsync(new ChatMessage { SenderId = 2, RecipientId = 1, Message = "Gone?", ChatGroupIdentitfier = "1_2" }).Wait();
				// The second client also receives its own messages, so "Great" made the count 2
				// and "Gone?" makes it 3; the service still delivered it, so the unchanged count
				// of 4 shows the view model stopped listening.
				Harness.Until(() => received.Count == 3);
				Assert.Equal(4, chat.Messages.Count);
				peter.DisconnectAsync().Wait();
			}
		}
	}
}
