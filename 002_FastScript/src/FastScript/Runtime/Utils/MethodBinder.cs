using FastScript.Runtime.Expressions;
using FastScript.Runtime.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime.Utils
{
  /// <summary>
  /// Overload resolution: selects the method, constructor or indexer of a group that a call's arguments bind to.
  /// </summary>
  public static class MethodBinder
  {
    /// <summary>An applicable candidate and the type each argument converts to.</summary>
    private class Candidate
    {
      public ParameterizedMember Member;
      public TypeInfo[] Targets;
      public bool IsExpanded;
      public bool UsesDefaults;
      public bool IsGeneric;
    }

    /// <summary>
    /// Selects the member that fits the arguments best (C#'s rules in a simple form: an exact type beats a conversion,
    /// a conversion to a narrower type beats one to a wider type, non-generic beats generic, normal form beats
    /// the expanded <c>params</c> form, no default values beats default values, members of a derived type hide
    /// those of its base types).
    /// </summary>
    /// <param name="candidates">Methods, constructors or indexer properties of one name.</param>
    /// <param name="arguments">The argument expressions (an <see cref="ArgumentExpression"/> gives ref/out/in,
    /// which must match the parameter's modifier; a constant int fits a narrower parameter), or null to bind by
    /// <paramref name="argumentTypes"/>.</param>
    /// <param name="argumentTypes">The argument types, used when <paramref name="arguments"/> is null;
    /// ref/out/in are not checked then, but a ref/out parameter needs the exact type.</param>
    /// <param name="typeArguments">Explicit type arguments of a generic method, or null (then a generic method's type
    /// arguments are inferred from the argument types: T from T, T[] and generic types like List&lt;T&gt;).</param>
    /// <returns>The member; a generic method definition comes back made with its type arguments. The arguments are
    /// not changed: the caller maps them to the parameters (default values, the <c>params</c> array). When no member
    /// fits with the ref/out/in given but one fits without them, that one is returned: the caller's argument check
    /// reports the modifier (cs124, cs125).</returns>
    /// <exception cref="MissingMemberException">No candidate fits the arguments.</exception>
    /// <exception cref="System.Reflection.AmbiguousMatchException">Several candidates fit and none is better.</exception>
    /// <exception cref="ArgumentException">No candidate fits and the explicit type arguments break the constraints
    /// of a generic method with that many type parameters.</exception>
    public static ParameterizedMember BindToMember(IEnumerable<ParameterizedMember> candidates, Expression[] arguments,
      TypeInfo[] argumentTypes = null, TypeInfo[] typeArguments = null)
    {
      // Null entries are dropped. With no members at all, the error message shows an empty name.
      var members = candidates?.Where(x => x != null).ToArray() ?? Array.Empty<ParameterizedMember>();
      var types = arguments != null ? arguments.Select(x => x.Type).ToArray() : argumentTypes ?? Array.Empty<TypeInfo>();
      // An empty list counts as none, so generic methods still get their type arguments inferred.
      if (typeArguments != null && typeArguments.Length == 0)
        typeArguments = null;

      ArgumentException typeArgumentError = null;
      var applicable = GetApplicable(members, arguments, types, typeArguments, true, ref typeArgumentError);
      var strict = applicable.Count != 0;
      // The relaxed pass needs argument expressions, since types alone carry no ref/out/in to
      // relax.
      if (!strict && arguments != null)
      {
        // A member that fits but for ref/out/in is returned: the caller's argument check reports it (cs124, cs125)
        applicable = GetApplicable(members, arguments, types, typeArguments, false, ref typeArgumentError);
      }

      if (applicable.Count == 0)
      {
        if (typeArgumentError != null)
          throw new ArgumentException(typeArgumentError.Message, typeArgumentError);
        throw new MissingMemberException("No overload for '" + members.FirstOrDefault()?.Name + "' matches the given arguments");
      }

      // Hiding is applied before betterness, so a derived type's overload wins even when a base
      // overload converts better.
      RemoveHidden(applicable);
      // The best candidate must beat every other one. If A beats B but ties C, there is no best.
      var best = applicable.FirstOrDefault(c => applicable.All(d => d == c || Compare(c, d, types) > 0));
      if (best != null)
        return best.Member;
      // A tie in the relaxed pass is reported as no match rather than ambiguity. Members is
      // non-empty here because a candidate was found.
      if (!strict)
        throw new MissingMemberException("No overload for '" + members[0].Name + "' matches the given arguments");
      throw new System.Reflection.AmbiguousMatchException("The call to '" + members[0].Name + "' is ambiguous");
    }

    private static List<Candidate> GetApplicable(ParameterizedMember[] members, Expression[] arguments, TypeInfo[] types,
      TypeInfo[] typeArguments, bool strict, ref ArgumentException typeArgumentError)
    {
      var result = new List<Candidate>();
      foreach (var item in members)
      {
        var member = item;
        var method = item as MethodInfo;
        var isGeneric = method != null && method.IsGenericMethodDefinition;
        if (isGeneric)
        {
          // Explicit type arguments take precedence over inference. A wrong count skips the
          // method.
          var args = typeArguments ?? InferTypeArguments(method, types);
          if (args == null || args.Length != method.GetGenericArguments().Length)
            continue;
          try
          {
            member = method.MakeGenericMethod(args);
          }
          catch (ArgumentException e)
          {
            // A constraint failure is kept only for explicit type arguments. With inferred ones it
            // is an ordinary mismatch.
            if (typeArguments != null)
              typeArgumentError = e;
            continue;
          }
          if (member == null)
            continue;
        }
        else if (typeArguments != null)
          continue;

        // The normal form is tried first, so a params method given an array argument counts as
        // unexpanded.
        var candidate = TryApply(member, arguments, types, strict, false) ?? TryApply(member, arguments, types, strict, true);
        if (candidate != null)
        {
          candidate.IsGeneric = isGeneric;
          result.Add(candidate);
        }
      }
      return result;
    }

    /// <summary>
    /// Checks the arguments against the member's parameters in the normal or the expanded params form.
    /// </summary>
    /// <remarks>The expanded form needs every fixed parameter given: the caller builds the params array from
    /// the arguments after them.</remarks>
    private static Candidate TryApply(ParameterizedMember member, Expression[] arguments, TypeInfo[] types, bool strict, bool expanded)
    {
      var parameters = member.Parameters;
      var count = parameters.Count;
      var hasParamArray = count > 0 && parameters[count - 1].IsParamArray && parameters[count - 1].Type.IsArray;
      // The normal form takes no more arguments than it has parameters. The expanded form needs a
      // params array.
      if (expanded ? !hasParamArray : types.Length > count)
        return null;

      var targets = new TypeInfo[types.Length];
      for (int i = 0; i < types.Length; i++)
      {
        // In expanded form, every argument from the params position on binds to the element type,
        // without a modifier.
        var inParamArray = expanded && i >= count - 1;
        var param = parameters[inParamArray ? count - 1 : i];
        targets[i] = inParamArray ? param.Type.GetElementType() : param.Type;
        var modifier = inParamArray ? ParameterModifier.None : param.Modifier;
        if (!IsApplicable(arguments?[i], types[i], targets[i], modifier, strict))
          return null;
      }

      var usesDefaults = false;
      // Every parameter past the arguments needs a default value. The exception is the params
      // array in expanded form, which may stay empty.
      for (int i = types.Length; i < count - (expanded ? 1 : 0); i++)
      {
        if (!parameters[i].HasDefaultValue)
          return null;
        usesDefaults = true;
      }

      return new Candidate { Member = member, Targets = targets, IsExpanded = expanded, UsesDefaults = usesDefaults };
    }

    private static bool IsApplicable(Expression argument, TypeInfo type, TypeInfo target, ParameterModifier modifier, bool strict)
    {
      if (type == null || target == null)
        return false;

      if (strict && argument != null)
      {
        var argModifier = (argument as ArgumentExpression)?.Modifier ?? ParameterModifier.None;
        if (argModifier != modifier && !(modifier == ParameterModifier.In && argModifier == ParameterModifier.None))
          return false;
      }

      // "out var x": the variable takes the parameter's type
      if (type == TypeInfo.Unknown)
        return true;

      // ref/out need the identical type. An argument of type Bad also passes.
      if (strict && (modifier == ParameterModifier.Ref || modifier == ParameterModifier.Out))
        return type == target || type == TypeInfo.Bad;

      // Any non-void type goes to object. With an expression, assignability is judged on the
      // expression itself, so a constant int can fit a byte.
      return target.IsSystemObject && !type.IsVoid || (argument != null ? target.IsImplicitlyAssignableFrom(argument) : target.IsImplicitlyAssignableFrom(type));
    }

    /// <summary>Removes the candidates declared in a base type of another candidate's type.</summary>
    private static void RemoveHidden(List<Candidate> candidates)
    {
      TypeInfo DeclaringType(Candidate c) => c.Member.DeclaringType ?? c.Member.Parent as TypeInfo;

      // Hidden candidates are computed before any are removed, so each one is tested against the
      // full set.
      var hidden = candidates.Where(c => candidates.Any(d =>
      {
        var type = DeclaringType(d);
        var baseType = DeclaringType(c);
        return type != null && baseType != null && type.IsSubclassOf(baseType);
      })).ToList();

      candidates.RemoveAll(hidden.Contains);
    }

    /// <summary>Returns 1 if <paramref name="a"/> is better than <paramref name="b"/>, -1 if worse, 0 if neither.</summary>
    private static int Compare(Candidate a, Candidate b, TypeInfo[] types)
    {
      bool aBetter = false, bBetter = false;
      for (int i = 0; i < types.Length; i++)
      {
        var result = CompareConversions(types[i], a.Targets[i], b.Targets[i]);
        aBetter |= result > 0;
        bBetter |= result < 0;
      }
      // A candidate that is better for some arguments and worse for none wins. Being better and
      // worse at once is a tie, with no tie-breakers.
      if (aBetter != bBetter)
        return aBetter ? 1 : -1;
      if (aBetter)
        return 0;

      // The tie-breakers apply in order: non-generic, then normal form, then no defaults, then
      // more parameters among expanded forms. Once the form test passes, b is expanded whenever a
      // is.
      if (a.IsGeneric != b.IsGeneric)
        return a.IsGeneric ? -1 : 1;
      if (a.IsExpanded != b.IsExpanded)
        return a.IsExpanded ? -1 : 1;
      if (a.UsesDefaults != b.UsesDefaults)
        return a.UsesDefaults ? -1 : 1;
      if (a.IsExpanded && a.Member.Parameters.Count != b.Member.Parameters.Count)
        return a.Member.Parameters.Count > b.Member.Parameters.Count ? 1 : -1;
      return 0;
    }

    /// <summary>Compares the conversions of an argument of type <paramref name="type"/> to two parameter types.</summary>
    private static int CompareConversions(TypeInfo type, TypeInfo first, TypeInfo second)
    {
      if (first == second)
        return 0;
      // An exact match wins. Otherwise the type that converts to the other is narrower and better:
      // for an int argument, long beats object.
      if (type == first)
        return 1;
      if (type == second)
        return -1;

      // every type converts to object (TypeInfo.IsAssignableFrom misses it for interfaces)
      var firstToSecond = second.IsSystemObject || second.IsImplicitlyAssignableFrom(first);
      var secondToFirst = first.IsSystemObject || first.IsImplicitlyAssignableFrom(second);
      if (firstToSecond != secondToFirst)
        return firstToSecond ? 1 : -1;
      // neither converts to the other: a signed integral type is better than an unsigned one
      if (OpHelper.IsSigned(first.TypeCode) && OpHelper.IsUnsigned(second.TypeCode))
        return 1;
      if (OpHelper.IsUnsigned(first.TypeCode) && OpHelper.IsSigned(second.TypeCode))
        return -1;
      return 0;
    }

    /// <summary>Infers a generic method's type arguments from the argument types, or returns null.</summary>
    private static TypeInfo[] InferTypeArguments(MethodInfo method, TypeInfo[] types)
    {
      var typeParameters = method.GetGenericArguments();
      var inferred = new TypeInfo[typeParameters.Length];
      var parameters = method.Parameters;
      var count = parameters.Count;

      var hasParamArray = count > 0 && parameters[count - 1].IsParamArray && parameters[count - 1].Type.IsArray;
      for (int i = 0; i < types.Length; i++)
      {
        TypeInfo paramType;
        // The last parameter binds as a whole when it is not a params array, or when the argument
        // count equals the parameter count and the last argument is an array. Otherwise the
        // argument binds to the element type.
        if (i < count - 1 || i == count - 1 && (!hasParamArray || types.Length == count && types[i] != null && types[i].IsArray))
          paramType = parameters[i].Type;
        else if (hasParamArray)
          paramType = parameters[count - 1].Type.GetElementType();
        else
          return null;

        if (!Infer(paramType, types[i], typeParameters, inferred))
          return null;
      }

      // Each type parameter must be inferred. One used only in the return type stays null, and the
      // method is skipped.
      return inferred.Any(x => x == null) ? null : inferred;
    }

    private static bool Infer(TypeInfo paramType, TypeInfo type, TypeInfo[] typeParameters, TypeInfo[] inferred)
    {
      // Arguments with no usable type add nothing, but they do not fail.
      if (paramType == null || type == null || type == TypeInfo.Null || type == TypeInfo.Unknown || type == TypeInfo.Bad)
        return true;

      if (paramType.IsGenericParameter)
      {
        var index = Array.IndexOf(typeParameters, paramType);
        if (index < 0 || inferred[index] == type)
          return true;
        // The wider of two inferred types is kept: int then long gives long, long then int stays
        // long, and string then int fails.
        if (inferred[index] == null || type.IsImplicitlyAssignableFrom(inferred[index]))
          inferred[index] = type;
        else if (!inferred[index].IsImplicitlyAssignableFrom(type))
          return false;
        return true;
      }

      if (!paramType.ContainsGenericParameters)
        return true;

      if (paramType.IsArray)
      {
        if (type.IsArray && type.GetArrayRank() == paramType.GetArrayRank())
          return Infer(paramType.GetElementType(), type.GetElementType(), typeParameters, inferred);
        // A rank mismatch infers nothing and leaves the decision to the applicability check.
        return true;
      }

      if (paramType.IsGenericType)
      {
        var definition = paramType.GetGenericTypeDefinition();
        // Base types are searched first, then interfaces, so List<int> against IEnumerable<T>
        // gives T = int.
        var match = FindGenericType(type, definition);
        if (match != null)
        {
          var paramArgs = paramType.GetGenericArguments();
          var typeArgs = match.GetGenericArguments();
          for (int i = 0; i < paramArgs.Length && i < typeArgs.Length; i++)
          {
            if (!Infer(paramArgs[i], typeArgs[i], typeParameters, inferred))
              return false;
          }
        }
      }

      return true;
    }

    /// <summary>Finds the type, one of its base types or interfaces, made from the generic type definition.</summary>
    private static TypeInfo FindGenericType(TypeInfo type, TypeInfo definition)
    {
      for (var t = type; t != null; t = t.BaseType)
      {
        if (t.IsGenericType && t.GetGenericTypeDefinition() == definition)
          return t;
      }

      return type.GetAllInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == definition);
    }
  }
}
