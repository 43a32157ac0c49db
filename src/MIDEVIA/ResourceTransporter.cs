/*
 * Moves an amount of a named resource from a source to a target in one call, after telling an
 * optional listener that the transport started. Either end may be null and is then skipped. Only
 * one callback is kept, so setting another replaces it.
 */
namespace MIDEVIA
{ 
    public class ResourceTransporter
    {
        public delegate void TransportStartedDelegate(IResourceSource source, IResourceTarget target, IResourceTemplate template, double amount);
        private TransportStartedDelegate transportStartedCallback;

        public void SetTransportStartedCallback(TransportStartedDelegate callback)
        {
            this.transportStartedCallback = callback;
        }

        public void TransportResource(IResourceSource source, IResourceTarget target, IResourceTemplate template, double amount)
        {
            if (this.transportStartedCallback != null)
            {
                this.transportStartedCallback(source, target, template, amount);
            }
            
			// template must not be null; its Name identifies the resource on both ends.
			if (source != null) source.SendResources(template.Name, amount);
			if (target != null) target.ReceiveResources(template.Name, amount);
        }

		public void Update(float elapsed)
		{
		}
    }
}
