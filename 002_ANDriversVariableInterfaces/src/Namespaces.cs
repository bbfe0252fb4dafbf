// Namespaces that the driver files name in usings but that hold no types of their own.
namespace AN.Drivers.Variable.Interfaces.Extensions { }
namespace AN.Drivers.Variable.Interfaces.Structs { }
namespace AN.Drivers.Variable.Interfaces.Structs.Calibration { }
