// Stand-in for the licence component (IxnenexFDFLoaderLib): never registered, never activated, no trial days left.
// Nothing sets it otherwise; not the real product.
namespace IxnenexFDFLoaderLib
{
    public class IxnenexFDFLoaderClass
    {
        public bool Property3 { get { return false; } }
        public bool Property4 { get { return false; } }
        public int Property7 { get { return 0; } }
        public void Method3() { }
    }
}
