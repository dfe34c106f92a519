/*
 * Nancy bootstrapper whose empty override skips the base container setup, registering nothing
 * there.
 */
using Nancy;
using Nancy.TinyIoc;

namespace RalmeNex.Services
{
    public class RemoteControlBootstrapper : DefaultNancyBootstrapper
    {
        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }
    }
}
