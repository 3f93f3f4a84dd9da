/*
 * Pairs a drop's descriptive content with raw bytes, which Newtonsoft serializes as a base64
 * string.
 */
namespace Milk
{
    public class Drop
    {
        public DropContent content;
        public byte[] data;

        public void setContent(DropContent content, byte[] data)
        {
            this.content = content;
            this.data = data;
        }
    }
}
