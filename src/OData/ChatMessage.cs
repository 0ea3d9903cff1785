/*
 * OData-side shape of a chat message: same ids, text and group identifier, with Person sender and
 * recipient and no creation time.
 */
namespace TorteTix.OData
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

        public Person Sender { get; set; }
        public Person Recipient { get; set; }
    }
}
