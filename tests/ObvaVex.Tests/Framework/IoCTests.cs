/*
 * Checks the shared container ObvaVex.IoC.Instance. The bool flag of Register chooses between one
 * shared instance and a new one for each Resolve, and Reset forgets every registration. The
 * collection attribute keeps other tests that use the container from running alongside this one.
 */
using ObvaVex.Components.Services;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Framework
{
    [Collection("IoC")]
    public class IoCTests
    {
        private interface IGreeter { string Name { get; } }
        private class Greeter : IGreeter { public string Name => "greeter"; }
        private class Consumer
        {
            public IGreeter Greeter { get; }
            public Consumer(IGreeter greeter) { Greeter = greeter; }
        }

        [Fact]
        public void SingletonAndTransientRegistrationsAndUnregisteredTypes()
        {
            Container.Reset();
            Container.Register<IGreeter, Greeter>(true);
            Assert.Same(Container.Resolve<IGreeter>(), Container.Resolve<IGreeter>());

            // Registering again without the flag replaces the singleton entry, so each Resolve now
            // builds a new object.
            Container.Register<IGreeter, Greeter>(false);
            Assert.NotSame(Container.Resolve<IGreeter>(), Container.Resolve<IGreeter>());

            // A concrete type that nobody registered is built through its constructor, whose arguments are resolved.
            Consumer consumer = Container.Resolve<Consumer>();
            Assert.IsType<Greeter>(consumer.Greeter);
            Assert.NotSame(consumer, Container.Resolve<Consumer>());

            // An interface that nobody registered resolves to null.
            Assert.Null(Container.Resolve<IDialogService>());

            Container.Reset();
            Assert.Null(Container.Resolve<IGreeter>());
        }
    }
}
