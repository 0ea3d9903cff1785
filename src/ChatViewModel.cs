/*
 * Backs a one-to-one chat between the signed-in profile (Settings.ProfileId) and a driver
 * identified by id. The constructor starts loading the driver's profile and subscribes to the chat
 * service's message event, which appends each live message to Messages.
 * SetChatGroupIdentifierCommand looks up the group identifier for the pair. If that identifier is
 * non-empty, it connects and joins that room. In either case it then loads the stored history into
 * the same collection. Send, join, leave and disconnect all pass the stored _chatGroupIdentifier,
 * so they rely on that command having run first.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace TorteTix
{
    public class ChatViewModel : BaseViewModel
    {
        /// <summary>
        /// Created directly in the constructor, while the profile service is resolved through
        /// DependencyService.
        /// </summary>
        private IChatServices _chatServices;
        private IProfileService _profileServices;

        /// <summary>
        /// Id of the other party, used as the recipient of sent messages and to decide which name
        /// labels an incoming message.
        /// </summary>
        private int _driverId;
        private ObservableCollection<ChatMessageViewModel> _messages;
        private ChatMessageViewModel _chatMessage;
        private string _driverName;

        /// <summary>
        /// GetDriverCommand runs an async void handler, so this constructor returns before _driver
        /// and DriverName are filled in.
        /// </summary>
        public ChatViewModel(int driverId)
        {
            _driverId = driverId;
            _profileServices = DependencyService.Get<IProfileService>();
            _chatServices = new ChatServices();
            _chatMessage = new ChatMessageViewModel();
            _messages = new ObservableCollection<ChatMessageViewModel>();
            // Subscribing here, before any connect or join, means every message the service raises
            // after joining lands in Messages.
            _chatServices.OnMessageReceivedAsync += _chatServices_OnMessageReceived;

            GetDriverCommand.Execute(null);
        }

        public int DriverId
        {
            get
            {
                return _driverId;
            }
            set
            {
                _driverId = value;
            }
        }

        /// <summary>
        /// Adding to the existing collection notifies bound views through ObservableCollection; the
        /// setter only matters when the whole collection is replaced.
        /// </summary>
        public ObservableCollection<ChatMessageViewModel> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                _messages = value;
                OnPropertyChanged("Messages");
            }
        }

        public ChatMessageViewModel ChatMessage
        {
            get
            {
                return _chatMessage;
            }
            set
            {
                _chatMessage = value;
                OnPropertyChanged("ChatMessage");
            }
        }

        public string DriverName
        {
            get
            {
                return _driverName;
            }
            set
            {
                _driverName = value;
                OnPropertyChanged("DriverName");
            }
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }

            set
            {
                isValid = value; OnPropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// Set by ExecuteGetDriverCommand; supplies the Recipient profile on send and the first
        /// name used to label incoming driver messages.
        /// </summary>
        private Profile _driver { get; set; }
        /// <summary>
        /// Assigned only in ExecuteSetChatGroupIdentifierCommand and then passed to join, leave and
        /// send.
        /// </summary>
        private string _chatGroupIdentifier { get; set; }

        /// <summary>
        /// Live messages are labelled with first names. History loaded in
        /// ExecuteSetChatGroupIdentifierCommand uses Sender.FullName instead.
        /// </summary>
        private void _chatServices_OnMessageReceived(object sender, ChatMessage e)
        {
            // Labels the driver's messages with the driver's first name and the user's own with the
            // user's. IsMine compares against the signed-in profile.
            _messages.Add(new ChatMessageViewModel() { Name = (e.SenderId == _driverId) ? _driver.FirstName : App.Profile.FirstName, Message = e.Message, IsMine = (e.SenderId == Settings.ProfileId) });
        }

        private bool isValid;

        #region connect
        Command connectCommand;
        public Command ConnectCommand
        {
            get { return connectCommand ?? (connectCommand = new Command(ExecuteConnectCommand)); }
        }

        /// <summary>
        /// Only opens the connection; joining the room is a separate step.
        /// </summary>
        async void ExecuteConnectCommand()
        {
            IsBusy = true;

            await _chatServices.ConnectAsync();
            IsBusy = false;
        }
        #endregion

        #region disconnect
        Command disconnectCommand;
        public Command DisconnectCommand
        {
            get { return disconnectCommand ?? (disconnectCommand = new Command(ExecuteDisconnectCommand)); }
        }

        /// <summary>
        /// The room is left while the connection is still open, and only then is the connection
        /// closed.
        /// </summary>
        async void ExecuteDisconnectCommand()
        {
            IsBusy = true;

            await _chatServices.LeaveRoomAsync(_chatGroupIdentifier);
            await _chatServices.DisconnectAsync();
            IsBusy = false;
        }
        #endregion

        #region SendMessage
        Command sendMessageCommand;
        public Command SendMessageCommand
        {
            get { return sendMessageCommand ?? (sendMessageCommand = new Command(ExecuteSendMessageCommand)); }
        }

        async void ExecuteSendMessageCommand()
        {
            IsBusy = true;

            // Both ids and both profiles travel with the message, and the group identifier tells
            // the service which room it belongs to.
            await _chatServices.SendAsync(new ChatMessage()
            {
                SenderId = Settings.ProfileId,
                Sender = App.Profile,
                RecipientId = _driverId,
                Recipient = _driver,
                Message = _chatMessage.Message,
                ChatGroupIdentitfier = _chatGroupIdentifier
            });
            // Tells bound controls to re-check whether Send can execute.
            this.sendMessageCommand.ChangeCanExecute();
            // Clears the draft only after SendAsync completes; if the send throws, the text is
            // kept. Clearing it last leaves Send disabled until something is typed again.
            _chatMessage.Message = string.Empty;
            IsBusy = false;
        }
        #endregion

        #region join room
        Command joinRoomCommand;
        public Command JoinRoomCommand
        {
            get { return joinRoomCommand ?? (joinRoomCommand = new Command(ExecuteJoinRoomCommand)); }
        }

        async void ExecuteJoinRoomCommand()
        {
            IsBusy = true;

            await _chatServices.JoinRoomAsync(_chatGroupIdentifier);
            IsBusy = false;
        }
        #endregion

        #region leave room
        Command leaveRoomCommand;
        public Command LeaveRoomCommand
        {
            get { return leaveRoomCommand ?? (leaveRoomCommand = new Command(ExecuteLeaveRoomCommand)); }
        }

        async void ExecuteLeaveRoomCommand()
        {
            IsBusy = true;

            await _chatServices.LeaveRoomAsync(_chatGroupIdentifier);
            IsBusy = false;
        }
        #endregion


        #region set chatgroupid
        Command setChatGroupIdentifierCommand;
        public Command SetChatGroupIdentifierCommand
        {
            get { return setChatGroupIdentifierCommand ?? (setChatGroupIdentifierCommand = new Command(ExecuteSetChatGroupIdentifierCommand)); }
        }

        async void ExecuteSetChatGroupIdentifierCommand()
        {
            IsBusy = true;

            // The identifier is looked up from the two profile ids, signed-in user first and
            // driver second.
            _chatGroupIdentifier = await _chatServices.GetChatGroupIdentifierAsync(Settings.ProfileId, _driverId);

            // When the lookup returns null or empty, no connection or join is attempted, but the
            // history below is still loaded.
            if (!string.IsNullOrEmpty(_chatGroupIdentifier))
            {
                await _chatServices.ConnectAsync();

                // join the chat room
                await _chatServices.JoinRoomAsync(_chatGroupIdentifier);
            }

            // History is fetched by the same id pair rather than by the identifier. Example:
            // profile 3 chatting with driver 7 loads the messages stored for (3, 7).
            var messages = await _chatServices.GetGroupChatAsync(Settings.ProfileId, _driverId);
            foreach (var message in messages)
            {
                // IsMine is true when the stored sender is the signed-in profile, the same test
                // the live-message handler uses.
                Messages.Add(new ChatMessageViewModel() { Name = message.Sender.FullName, Message = message.Message, IsMine = (message.SenderId == Settings.ProfileId) });
            }

            IsBusy = false;
            this.setChatGroupIdentifierCommand.ChangeCanExecute();
        }
        #endregion

        #region getdriver
        Command getDriverCommand;
        public Command GetDriverCommand
        {
            get { return getDriverCommand ?? (getDriverCommand = new Command(ExecuteGetDriverCommand)); }
        }

        async void ExecuteGetDriverCommand()
        {
            IsBusy = true;

            // DriverName goes through its setter, so bound views receive the driver's full name
            // once the fetch completes.
            _driver = await _profileServices.GetAsync(_driverId);
            DriverName = _driver.FullName;
            IsBusy = false;
        }
        #endregion

    }
}
