/*
 * A chat message between two profiles: sender and recipient ids and Profile objects, the text, the
 * identifier of their conversation group and a creation time.
 */
using System;

namespace TorteTix
{
    public class ChatMessage
    {
        public ChatMessage()
        {

        }

        public int Id { get; set; }
        public int SenderId { get; set; }
        public int RecipientId { get; set; }
        public string Message { get; set; }
        public string ChatGroupIdentitfier { get; set; }

        public DateTime DateCreated { get; set; }
        public Profile Sender { get; set; }
        public Profile Recipient { get; set; }
    }
}
