using System;
using System.Linq;

namespace FastScript.Runtime.Types
{
  static class ArrayHelper
  {
    private static WrappedArray CreateWrappedArray(TypeInfo arrayType, TypeInfo elementType, int rank)
    {
      TypeInfo[] interfaces = arrayType.GetInterfaces();
      TypeInfo[] newInterfaces = new TypeInfo[interfaces.Length];

      for (int i = 0; i < interfaces.Length; i++)
      {
        TypeInfo currentInterface = interfaces[i];

        // Every generic interface of an array has one type argument, the element type, so it is
        // rebuilt with the script element type. Non-generic interfaces are kept as they are.
        if (currentInterface.IsGenericType)
          currentInterface = new WrappedType(currentInterface, currentInterface.Name, null, new[] { elementType });

        newInterfaces[i] = currentInterface;
      }

      return new WrappedArray(arrayType, elementType, rank, newInterfaces);
    }

    public static TypeInfo MakeArrayType(TypeInfo type, int rank)
    {
      var systemType = type.UnderlyingSystemType;
      // there is an issue with MakeArrayType(1) and MakeArrayType() -- the first one makes a multi dimensional array, the second an array with 1 dimension
      // so we have to specifically ask for element type
      Type arraySystemType = (rank == 1 ? systemType.MakeArrayType() : systemType.MakeArrayType(rank));

      // Among the items of this type, a WrappedArray with the same element type and rank is
      // returned before a new one is built.
      TypeInfo arrayType = type.ToType(arraySystemType);

      // TypeInfo[][] has same underlying system type as TypeInfo[,] if the rank = 2, so the above forces two different runtime objects to represent them
      return arrayType.Items.OfType<WrappedArray>().Where(x => x.ElementType == type && x.Rank == rank).FirstOrDefault() ??
        CreateWrappedArray(arrayType, type, rank);
    }
  }
}
