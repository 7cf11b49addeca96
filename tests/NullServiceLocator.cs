using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Sdmt.Tests
{
    /// <summary>
    /// The program's service locator without the main window's view model, which needs WPF: the
    /// processing code that asks for it gets nothing.
    /// </summary>
    internal sealed class NullServiceLocator : ServiceLocatorImplBase
    {
        public static void Install() => ServiceLocator.SetLocatorProvider(() => new NullServiceLocator());

        protected override object DoGetInstance(Type serviceType, string key) => null;

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new object[0];
    }
}
