namespace System.Runtime.CompilerServices;

// ReSharper disable once InconsistentNaming
// ReSharper disable once UnusedType.Global
internal sealed class IsExternalInit;
