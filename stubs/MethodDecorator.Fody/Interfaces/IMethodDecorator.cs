// Stand-in for MethodDecorator.Fody's interface assembly (not served as a package here). An
// attribute that implements IMethodDecorator marks methods for the weaver in ../Weaver, which calls
// Init, then OnEntry, then OnExit or OnException around each marked method.
using System;
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces
{
    public interface IMethodDecorator
    {
        void Init(object instance, MethodBase method, object[] args);
        void OnEntry();
        void OnExit();
        void OnException(Exception exception);
    }
}
