// Stand-in for the Sylarel host program's COM automation interface, which comes from the host's
// type library (Interop.Sylarel) and cannot be had here. No member of it is called.
namespace Sylarel
{
    public interface ISylarel
    {
    }
}
