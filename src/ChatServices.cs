/*
 * Wraps one SignalR hub connection and two HTTP reads for chat between two profiles. ConnectAsync
 * builds and starts the connection and routes each incoming AddMessage call to
 * OnMessageReceivedAsync; the send and join calls invoke hub methods over that same connection, so
 * ConnectAsync has to run before them. DisconnectAsync disposes the connection and clears the
 * field, so a later ConnectAsync builds a fresh one. GetGroupChatAsync asks the service for the
 * pair's group identifier and reads the stored messages with it over OData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Simple.OData.Client;

namespace TorteTix
{
	/// <summary>
	/// Chat rooms on the service's hub (Settings.ChatHubUrl + Settings.ChatHubName); a room is the
	/// group of two parents, and its history comes from the service.
	/// </summary>
	public class ChatServices : IChatServices
	{
		static readonly HttpClient http = new HttpClient();
		HubConnection connection;

		public event EventHandler<ChatMessage> OnMessageReceivedAsync;

		public async Task ConnectAsync()
		{
			// The token goes in an api_token header. TrimEnd leaves exactly one slash before the
			// hub name, so "h/" or "h" with "chat" both give "h/chat".
			connection = new HubConnectionBuilder()
				.WithUrl(Settings.ChatHubUrl.TrimEnd('/') + "/" + Settings.ChatHubName, options => options.Headers.Add("api_token", Settings.Token))
				.Build();
			// Subscribers receive the app's ChatMessage, which AutoMapper builds from the wire
			// type. With no subscriber, nothing is mapped.
			connection.On<TorteTix.OData.ChatMessage>("AddMessage", message => OnMessageReceivedAsync?.Invoke(this, Mapper.Map<ChatMessage>(message)));
			await connection.StartAsync();
		}

		public async Task DisconnectAsync()
		{
			if (connection != null)
			{
				await connection.DisposeAsync();
				connection = null;
			}
		}

		public Task SendAsync(ChatMessage message)
		{
			// Only these four fields are copied onto the wire type, so the rest of the message is
			// not sent.
			return connection.InvokeAsync("Send", new TorteTix.OData.ChatMessage
			{
				SenderId = message.SenderId,
				RecipientId = message.RecipientId,
				Message = message.Message,
				ChatGroupIdentitfier = message.ChatGroupIdentitfier
			});
		}

		public Task JoinRoomAsync(string roomName)
		{
			return connection.InvokeAsync("JoinRoom", roomName);
		}

		public Task LeaveRoomAsync(string roomName)
		{
			// A room is left only over a live connection; a closed one has left its rooms already.
			return connection?.State != HubConnectionState.Connected || roomName == null ? Task.CompletedTask : connection.InvokeAsync("LeaveRoom", roomName);
		}

		public Task JoinGroupsAsync()
		{
			return connection.InvokeAsync("JoinGroups", Settings.ProfileId);
		}

		public async Task<string> GetChatGroupIdentifierAsync(int profile1Id, int profile2Id)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, string.Format(Settings.ServiceUrl + "/Custom/GetChatGroupIdentifier/{0}/{1}", profile1Id, profile2Id));
			request.Headers.Add("api_token", Settings.Token);
			using (var response = await http.SendAsync(request))
			{
				response.EnsureSuccessStatusCode();
				// The body is a JSON string, so it is deserialized rather than read raw, which
				// drops its quotes.
				return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
			}
		}

		public async Task<List<ChatMessage>> GetGroupChatAsync(int profile1Id, int profile2Id)
		{
			var room = await GetChatGroupIdentifierAsync(profile1Id, profile2Id);
			var client = new ODataClient(TorteTix.OData.Service.ODataSettings);
			var messages = await client.For<TorteTix.OData.ChatMessage>()
				.Filter(x => x.ChatGroupIdentitfier == room)
				.Expand(x => x.Sender)
				.FindEntriesAsync();
			return Mapper.Map<List<ChatMessage>>(messages.ToList());
		}
	}
}
