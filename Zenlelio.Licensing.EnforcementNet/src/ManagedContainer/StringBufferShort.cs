/*
 * Buffer reporting its capacity as ushort, with growth capped at BufferSize.VeryLarge.
 */
namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal class StringBufferShort : StringBufferBase<ushort>
    {
        public StringBufferShort(BufferSize size)
            : base(size)
        {
        }


        public override ushort Size => (ushort)InternalSize;


        protected override BufferSize MaxSize => BufferSize.VeryLarge;
    }
}
