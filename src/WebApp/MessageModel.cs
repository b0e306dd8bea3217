/*
 * Declares an empty model class in WebApp with only a parameterless constructor.
 */
namespace WebApp
{
    public class MessageModel
    {
        public MessageModel()
        {
        }
    }
}
