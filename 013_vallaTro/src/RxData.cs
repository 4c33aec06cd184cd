
/*
 * Holds one reliable frame's id, protocol and payload for the Rx thread.
 */
namespace vallaTro
{
    public class RxData
    {
        public byte id;
        public byte protocol;
        public byte[]? data;
        public RxData() { }
    }
}
