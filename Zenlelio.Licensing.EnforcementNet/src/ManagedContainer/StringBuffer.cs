/*
 * Buffer reporting its capacity as uint and able to grow up to BufferSize.Extreme.
 */
namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal class StringBuffer : StringBufferBase<uint>
    {
        public StringBuffer(BufferSize size)
            : base(size)
        {
        }


        public override uint Size => (uint)InternalSize;


        protected override BufferSize MaxSize => BufferSize.Extreme;
    }
}
