// Namespaces that the driver files name in usings but that hold no types of their own.
namespace AN.Drivers.Variable.Internal.Commands.Interface { }
namespace CALLABEX.Utils { }
