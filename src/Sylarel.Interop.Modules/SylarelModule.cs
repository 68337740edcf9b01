namespace Sylarel.Interop.Modules
{
    public abstract class SylarelModule
    {
        private readonly ModuleInitEventArgs _InitArgs = new ModuleInitEventArgs();

        protected ISylarel Sylarel { get; private set; }

        // Called by the module loader, which finds it by its signature.
        private bool Initialize(ISylarel sylarel)
        {
            // Set before OnInit so an override can already reach the host through Sylarel.
            Sylarel = sylarel;
            return OnInit(_InitArgs);
        }

        protected abstract bool OnInit(ModuleInitEventArgs e);
    }
}
