/*
 * Holds a drop's text fields; a null field is sent as JSON null.
 */
namespace Milk
{
    public class DropContent
    {
        public string nickname;
        public string signature;
        public string note;
    }
}
