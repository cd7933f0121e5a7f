using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommsModel;
using TestSupport;
using Xunit;

namespace JaldeRix.Tests
{
    /// <summary>
    /// JaldeRix's internal ConnectionManager and Connection, reached by reflection. Under Mono a
    /// direct call into JaldeRix's internals makes the runtime read JaldeRix's assembly attributes
    /// to check InternalsVisibleTo, and it aborts on ThemeInfo, whose assembly
    /// (PresentationFramework) Mono lacks; reflection makes no such check.
    /// </summary>
    internal static class Connections
    {
        private static readonly Assembly JaldeRix = typeof(RecentConnectionCache).Assembly;
        private static readonly Type ManagerType = JaldeRix.GetType("JaldeRix.ConnectionManager", true);

        /// <summary>
        /// Runs CommsObjectState's static constructor on the user interface thread before any test,
        /// so the units' handlers are posted there too, as in the program. Units answer through
        /// socket callbacks on the pool while tests wait; Mono adds pool threads slowly, so start
        /// with enough.
        /// </summary>
        [ModuleInitializer]
        internal static void StartUiThread()
        {
            ThreadPool.SetMinThreads(64, 64);
            UiThread.Run(() => RuntimeHelpers.RunClassConstructor(typeof(CommsObjectState).TypeHandle));
        }

        private static object Manager
        {
            get { return ManagerType.GetProperty("Instance").GetValue(null); }
        }

        /// <summary>ConnectionManager.Instance.Connect with these arguments.</summary>
        internal static object Connect(params object[] arguments)
        {
            MethodInfo connect = ManagerType.GetMethods().Single(m => m.Name == "Connect"
                && m.GetParameters().Length >= arguments.Length
                && m.GetParameters().Zip(arguments, (p, a) => p.ParameterType.IsInstanceOfType(a)).All(ok => ok)
                && m.GetParameters().Skip(arguments.Length).All(p => p.IsOptional));
            object[] all = arguments.Concat(connect.GetParameters().Skip(arguments.Length).Select(p => p.DefaultValue)).ToArray();
            return Invoke(() => connect.Invoke(Manager, all));
        }

        internal static void Disconnect(object connection)
        {
            Invoke(() => ManagerType.GetMethod("Disconnect").Invoke(Manager, new[] { connection }));
        }

        /// <summary>ConnectionManager.Instance.Connections.</summary>
        internal static object[] All
        {
            get { return ((IEnumerable)ManagerType.GetProperty("Connections").GetValue(Manager)).Cast<object>().ToArray(); }
        }

        internal static T Get<T>(object connection, string property)
        {
            return (T)connection.GetType().GetProperty(property).GetValue(connection);
        }

        internal static CommsManager CommsManager(object connection)
        {
            return Get<CommsManager>(connection, "CommsManager");
        }

        /// <summary>
        /// Adds a handler to one of the connection's events; the handler gets the event's
        /// arguments after the connection itself.
        /// </summary>
        internal static void On(object connection, string eventName, Action<object[]> handler)
        {
            EventInfo info = connection.GetType().GetEvent(eventName);
            ParameterExpression[] parameters = info.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression arguments = Expression.NewArrayInit(typeof(object), parameters.Skip(1).Select(p => Expression.Convert(p, typeof(object))));
            Delegate call = Expression.Lambda(info.EventHandlerType, Expression.Invoke(Expression.Constant(handler), arguments), parameters).Compile();
            info.AddEventHandler(connection, call);
        }

        /// <summary>Starts the connect on the user interface thread and waits for ConnectionComplete.</summary>
        internal static object ConnectAndWait(Func<object> connect)
        {
            var complete = new TaskCompletionSource<bool>();
            object connection = null;
            UiThread.Run(() =>
            {
                connection = connect();
                On(connection, "ConnectionComplete", args => complete.TrySetResult(true));
                On(connection, "ConnectionFailure", args => complete.TrySetException(new Exception((string)args[0])));
            });

            Assert.True(complete.Task.Wait(25000), "ConnectionComplete was not raised");
            Assert.True(complete.Task.Result);
            Assert.NotNull(CommsManager(connection));
            return connection;
        }

        internal static byte[] UnitAddresses(object connection)
        {
            byte[] addresses = null;
            UiThread.Run(() => addresses = CommsManager(connection).CommsObjects.Select(unit => unit.CoreVbf.Address).OrderBy(a => a).ToArray());
            return addresses;
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
