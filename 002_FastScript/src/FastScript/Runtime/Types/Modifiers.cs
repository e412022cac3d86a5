using System;

namespace FastScript.Runtime.Types
{
  /// <summary>Member and type modifiers; the access bits are ordered private &lt; protected &lt; internal &lt; public.</summary>
  [Flags]
  public enum Modifiers
  {
    None = 0,
    Private = 1,
    Protected = 2,
    Internal = 4,
    Public = 8,
    Abstract = 16,
    Virtual = 32,
    Override = 64,
    New = 128,
    Static = 256,
    Readonly = 512,
    Partial = 1024,
    Sealed = 2048,

    /// <summary>Access modifiers.</summary>
    AccessModifiers = Private | Protected | Internal | Public,
    /// <summary>Access scope of a class.</summary>
    MaskClassScope = AccessModifiers,
    /// <summary>Modifiers allowed on a class.</summary>
    ClassModifiers = AccessModifiers | Abstract | New | Static | Partial | Sealed,
    /// <summary>Modifiers allowed on a constructor.</summary>
    CtorModifiers = AccessModifiers | Static,
    /// <summary>Modifiers allowed on a constant.</summary>
    ConstantModifiers = AccessModifiers | New
  }

  /// <summary>Result of comparing the signatures of two members.</summary>
  public enum SignatureResult
  {
    Match,
    NotMatch,
    ReturnTypesNotMatch,
    AccessModifiersNotMatch,
    AccessorsNotMatch
  }

  /// <summary>A member that can take a slot of the virtual member table.</summary>
  public interface IVirtualMember
  {
    string Name { get; }

    Modifiers Modifiers { get; }

    int VmtSlot { get; set; }

    SignatureResult IsSameSignature(IVirtualMember other);
  }

  /// <summary>A member that can implement an interface member.</summary>
  public interface IInterfaceMember
  {
    string Name { get; }

    SignatureResult IsSameSignature(IInterfaceMember other);
  }

  /// <summary>Provides the type system's types for .NET types.</summary>
  public interface ITypeProvider
  {
    TypeInfo GetType(Type type);
  }
}
