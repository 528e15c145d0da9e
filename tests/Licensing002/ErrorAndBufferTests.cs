/*
 * Tests three parts of the enforcement library. Error codes are formatted, and string buffers grow
 * through the BufferSize steps. NativeList fills its elements lazily. NumberList plays the native
 * side: each request writes ten times the element's index into the shared buffer and records the
 * index, so the tests can see when and in which order data was fetched.
 */
using System.Runtime.InteropServices;
using System.Text;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Zenlelio.Licensing.EnforcementNet.ManagedContainer;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Tests.Licensing002;

/// <summary>
/// Error codes, the growing string buffers and the lazily filled native list.
/// </summary>
public class ErrorAndBufferTests
{
    [Fact]
    public void ErrorCodes_SplitAtTenThousand()
    {
        // 30042 splits into 3 and 42 around ten thousand, shown as two digits and four digits:
        // "03-0042".
        Assert.Equal("03-0042", ((ErrorIds)30042).ToErrorCodeString());
        Assert.Equal("12-0042", ((ApiResult)120042).ToErrorCode());
    }

    [Fact]
    public void StringBuffer_GrowsStepByStepUpToItsLimit()
    {
        var buffer = new StringBuffer(BufferSize.Small);
        buffer.Increase();
        Assert.Equal((uint)BufferSize.Medium, buffer.Size);

        // The trailing zero byte ends the string; ToString decodes the UTF-8 bytes up to it, so
        // the non-ASCII letters come back intact.
        var bytes = Encoding.UTF8.GetBytes("Grüße\0");
        Marshal.Copy(bytes, 0, buffer.Data, bytes.Length);
        Assert.Equal("Grüße", buffer.ToString());
        // The whole buffer of Medium size is returned even though the string is shorter and the
        // allowed maximum is larger.
        Assert.Equal((int)BufferSize.Medium, buffer.GetBytes(ushort.MaxValue).Length);

        // The short buffer stops at VeryLarge, the other at the largest size there is.
        var shortBuffer = new StringBufferShort(BufferSize.VeryLarge);
        var e = Assert.Throws<ZenlelioLicensingEnforcementNetException>(() => shortBuffer.Increase());
        Assert.Equal(ErrorIds.InvalidBufferSize.ToErrorCodeString(), e.ErrorCode);
        Assert.Throws<ZenlelioLicensingEnforcementNetException>(() => new StringBuffer(BufferSize.Extreme).Increase());
    }

    [Fact]
    public void NativeList_FillsEachElementOnFirstReadAndRefreshesAllOnUpdate()
    {
        var list = new NumberList(3);

        // Reading index 2 first requests data for that element alone, and it holds 2 × 10 = 20.
        Assert.Equal(20, list[2].Value);
        // The second read returns the cached element without a new request, as the request list
        // shows.
        Assert.Same(list[2], list[2]);
        Assert.Equal([2], list.Requested);

        Assert.Equal([0, 10, 20], list.Select(n => n.Value));
        // Enumeration requests only the elements not yet filled, 0 and then 1, after the earlier
        // 2.
        Assert.Equal([2, 0, 1], list.Requested);

        list.Refresh();
        // Refresh requests data again for every element, in index order.
        Assert.Equal([2, 0, 1, 0, 1, 2], list.Requested);

        using var enumerator = list.GetEnumerator();
        // Current before the first MoveNext throws.
        Assert.Throws<InvalidOperationException>(() => enumerator.Current);
    }

    private struct NativeNumber
    {
        public int Value;
    }

    private class Number : IUpdateableNativeElement<NativeNumber>
    {
        public Number(int index) => Index = index;
        public int Index { get; }
        public int Value { get; private set; }
        public void Update(NativeNumber data) => Value = data.Value;
    }

    /// <summary>
    /// A native list whose "native side" writes ten times the index into the shared buffer.
    /// </summary>
    private class NumberList(int count) : NativeList<Number, NativeNumber, Number>(count)
    {
        public List<int> Requested { get; } = [];

        public void Refresh() => UpdateList();

        protected override Number CreateElementAt(int index) => new(index);

        protected override void RequestElementData(Number context, IntPtr buffer)
        {
            Requested.Add(context.Index);
            Marshal.StructureToPtr(new NativeNumber { Value = context.Index * 10 }, buffer, false);
        }
    }
}
