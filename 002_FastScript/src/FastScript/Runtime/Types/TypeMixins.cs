using System.Collections.Generic;

namespace FastScript.Runtime.Types
{
  public static class TypeMixins
  {
    public static bool IsInstanceOfType(this TypeInfo type, object value)
    {
      if (value == null)
        return false;

      if (value is DataContext dataContext)
        return type.IsAssignableFrom(dataContext.Owner as TypeInfo);

      if (type is ScriptTypeInfo)
        return false;

      return type.UnderlyingSystemType.IsInstanceOfType(value);
    }

    public static bool IsSubclassOf(this TypeInfo type, TypeInfo other)
    {
      if (type == other)
        return false;

      while (type != null)
      {
        if (type == other)
          return true;
        type = type.BaseType;
      }

      return false;
    }

    public static bool ImplementsInterface(this TypeInfo type, TypeInfo iface)
    {
      foreach (var intf in type.GetAllInterfaces())
      {
        if (intf == iface)
          return true;

        if (intf.IsGenericType && iface.IsGenericType
          && intf.GetGenericTypeDefinition() == iface.GetGenericTypeDefinition())
        {
          var types = intf.GetGenericArguments();
          var sargs = iface.GetGenericArguments();

          var match = true;
          for (var i = 0; i < types.Length; i++)
          {
            if (sargs[i].IsAssignableFrom(types[i]))
              continue;

            match = false;
            break;
          }

          if (match)
            return true;
        }
      }

      return false;
    }

    public static IEnumerable<TypeInfo> GetAllInterfaces(this TypeInfo type)
    {
      foreach (var intf in type.GetInterfaces())
      {
        yield return intf;

        foreach (var x in intf.GetAllInterfaces())
          yield return x;
      }
    }
  }
}
