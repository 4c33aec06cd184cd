/*
 * Checks both ring buffers: a buffer of n slots holds at most n - 1 items, writes wrap past the
 * end, peeks leave the data in place, and a write that doesn't fit whole is refused.
 */
using garnoNix;

public class GarnoNixTests
{
    [Fact]
    public void CircularBufferByte_WrapsPeeksAndRefusesWhatDoesNotFit()
    {
        var ring = new CircularBufferByte();
        Assert.True(ring.Init(8));
        // Init(8) gives 7 usable slots: after 6 in, 4 out and 4 in, 6 are held, so the 2-byte
        // write is refused whole rather than cut.
        Assert.Equal(6, ring.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 6));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, ring.Read(4));
        Assert.Equal(4, ring.Write(new byte[] { 7, 8, 9, 10 }, 4));      // wraps past the end
        Assert.Equal(0, ring.Write(new byte[] { 11, 12 }, 2));            // 6 of 7 usable slots taken
        Assert.Equal(1, ring.Write((byte)11));
        Assert.Equal(0, ring.Write((byte)12));
        Assert.Equal(new byte[] { 5, 6, 7 }, ring.ReadTry(3));            // peek leaves the data
        Assert.Equal(7, ring.GetLength());
        // Clear(2) drops the two oldest bytes, 5 and 6.
        Assert.True(ring.Clear(2));
        Assert.Equal(new byte[] { 7, 8, 9, 10, 11 }, ring.Read(100));     // not enough data: what is there
        Assert.Null(ring.Read());
        ring.Write(new byte[] { 1, 2 }, 2);
        Assert.True(ring.Clear());
        Assert.Equal(0, ring.GetLength());
    }

    [Fact]
    public void CircularBuffer_StoresClonesAndKeepsOneSlotFree()
    {
        var ring = new CircularBuffer<string>();
        Assert.False(ring.Init(0));
        Assert.True(ring.Init(4));
        // Init(4) holds at most 3, so a 4-item write is refused whole.
        Assert.Equal(0, ring.Write(new[] { "a", "b", "c", "d" }, 4));
        Assert.Equal(3, ring.Write(new[] { "a", "b", "c" }, 3));
        Assert.Equal(0, ring.Write("d"));
        Assert.Equal(new[] { "a", "b" }, ring.ReadTry(2));
        Assert.Equal(new[] { "a" }, ring.Read(1));
        Assert.Equal(1, ring.Write("d"));
        Assert.True(ring.Clear(5));                                       // more than stored empties it
        Assert.Null(ring.Read());
    }
}
