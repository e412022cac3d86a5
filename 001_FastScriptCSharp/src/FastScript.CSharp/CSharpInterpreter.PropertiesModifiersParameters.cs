/*
 * Turns parsed syntax nodes for properties, indexers, structs, type declarations, modifiers,
 * namespaces and parameters into runtime metadata, and maps operator and modifier text to their
 * enum values. Declarations are handled across several passes. Properties and indexers are built
 * with their accessor method objects in CreateMemberDefinitions and stored in _cache under their
 * syntax node. CreateMemberInitializers fetches the same object again to parse accessor bodies and
 * initializers. Structs are created in CreateTypeDefinitions and get their interfaces in
 * CreateMemberDefinitions. Failures are reported through Error with a code, and parsing of that
 * declaration stops by returning false or null.
 */
using FastScript.Interpreter;
using FastScript.Runtime;
using FastScript.Runtime.Statements;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable IDE0051

namespace FastScript.CSharp
{
  /// <summary>
  /// Interpreter for C# scripts.
  /// </summary>
  public partial class CSharpInterpreter : InterpreterBase
  {
    /// <summary>
    /// Builds getter and setter method objects from one accessor block and checks the combination.
    /// A second getter or second setter reports cs77. Accessor modifiers are parsed before the
    /// accessor object exists, so a rejected modifier leaves that accessor uncreated.
    /// </summary>
    bool CreatePropertyGetterSetter(Ast.NodeInfo root, ScriptPropertyInfo property)
    {
      // Both counters are handed by ref to ParseGetterSetterModifiers, which updates them; only
      // the checks after the loop read them.
      int accessorCount = 0, accessorsWithAccessModifier = 0;
      bool getterHasBody = false, setterHasBody = false;
      foreach (var node in root.GetNodes())
      {
        if (node.Name == "property_getter")
        {
          if (property.GetMethod != null)
          {
            Error(node, "cs77");
            return false;
          }

          if (!ParseGetterSetterModifiers(node, property, out var getterModifiers, ref accessorCount, ref accessorsWithAccessModifier))
            return false;

          // Whether an accessor has a body is recorded here and used after the loop to decide if
          // the property is automatic.
          getterHasBody = !node.GetNode("method_body").IsNull;
          property.CreateGetter(getterModifiers);
          // SetPos is called on GetMethod directly after CreateGetter, so CreateGetter must have
          // filled GetMethod by this point.
          property.GetMethod.SetPos(node);
        }
        else if (node.Name == "property_setter")
        {
          if (property.SetMethod != null)
          {
            Error(node, "cs77");
            return false;
          }

          if (!ParseGetterSetterModifiers(node, property, out var setterModifiers, ref accessorCount, ref accessorsWithAccessModifier))
            return false;

          setterHasBody = !node.GetNode("method_body").IsNull;
          property.CreateSetter(setterModifiers, "value");
          property.SetMethod.SetPos(node);
        }
      }

      // Both accessors carrying their own access modifier is rejected, e.g. `private get;
      // protected set;`.
      if (accessorsWithAccessModifier == 2)
      {
        Error(root, "cs79");
        return false;
      }
      // A single accessor modifier is only allowed when the other accessor also exists. `get;
      // private set;` passes with counts 2 and 1, but `private get;` alone fails with cs80.
      if (accessorsWithAccessModifier == 1 && accessorCount != 2)
      {
        Error(root, "cs80");
        return false;
      }
      // An empty accessor block such as `{ }` reports cs81.
      if (accessorCount == 0)
      {
        Error(root, "cs81");
        return false;
      }

      // With no bodies, a plain property becomes automatic and gets a backing field. An indexer
      // becomes automatic only when abstract and never gets a backing field. So `int X { get; set;
      // }` gets a field, while a non-abstract `int this[int i] { get; set; }` gets neither.
      if (!getterHasBody && !setterHasBody)
      {
        if (!property.IsIndexProperty || property.IsAbstract)
          property.SetAutoProperty();
        if (!property.IsIndexProperty)
          property.CreateBackingField();
      }
      return true;
    }

    /// <summary>
    /// Second-pass counterpart of CreatePropertyGetterSetter. It relies on GetMethod and SetMethod
    /// already existing and being ScriptMethodInfo. The method_body node is passed on even when the
    /// accessor has none.
    /// </summary>
    void ParsePropertyGetterSetterBodies(Ast.NodeInfo root, ScriptPropertyInfo property)
    {
      foreach (var node in root.GetNodes())
      {
        if (node.Name == "property_getter")
          ((ScriptMethodInfo)property.GetMethod).Body = ParseMethodBody(node.GetNode("method_body"), property.GetMethod);
        else if (node.Name == "property_setter")
          ((ScriptMethodInfo)property.SetMethod).Body = ParseMethodBody(node.GetNode("method_body"), property.SetMethod);
      }
    }

    /// <summary>
    /// Handles both property forms. An accessor block goes through CreatePropertyGetterSetter. An
    /// expression body (`=&gt; expr`) gets only a getter with no modifiers, so such a property has
    /// no setter.
    /// </summary>
    bool CreatePropertyAccessors(Ast.NodeInfo root, ScriptPropertyInfo property)
    {
      foreach (var node in root.GetNodes())
      {
        if (node.Name == "property_get_set")
        {
          if (!CreatePropertyGetterSetter(node, property))
            return false;
        }
        else if (node.Name == "lambda_expression")
        {
          property.CreateGetter(Modifiers.None);
        }
      }
      return true;
    }

    /// <summary>
    /// Parses accessor bodies, an expression body, or an `= value` initializer. Nodes are handled
    /// in order, and the cs82 return stops any later nodes from being parsed.
    /// </summary>
    void ParsePropertyBodiesAndInitializer(Ast.NodeInfo root, ScriptPropertyInfo property)
    {
      foreach (var node in root.GetNodes())
      {
        if (node.Name == "property_get_set")
        {
          ParsePropertyGetterSetterBodies(node, property);
        }
        else if (node.Name == "lambda_expression")
        {
          ((ScriptMethodInfo)property.GetMethod).Body = ParseLambdaExpression(node, property.GetMethod);
        }
        else if (node.Name == "expression")
        {
          // Only automatic properties may have an initializer, because the value is stored as the
          // initializer of the backing field.
          if (!property.IsAutoProperty)
          {
            Error(node, "cs82");
            return;
          }
          ParseFieldInitializer(node, property.BackingField);
        }
      }
    }

    /// <summary>
    /// Two-pass handler for ordinary properties. The first pass validates the declaration and
    /// creates and caches the property. The second pass looks it up and parses its bodies.
    /// </summary>
    void ParseRegularPropertyDeclaration(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      var prop = root.GetNode("regular_property_declaration");
      var identNode = prop.GetNode("ident");

      if (pass == Pass.CreateMemberDefinitions)
      {
        string name = ParseMemberName(prop);
        var type = parent as TypeInfo;
        // A dotted member name marks an extension property. Its allowed set is None, so any
        // written modifier is rejected and ParseModifiers forces it to Public.
        bool isExtensionProperty = name.Contains(".");
        bool isValueType = type.IsValueType;
        bool isInterface = type.IsInterface;

        if (!CheckName(identNode, type, name))
          return;
        if (!CheckExistingMembers(identNode, parent, name))
          return;
        if (!ParseType(root.GetNode("type"), parent, out var propType))
          return;

        // Allowed modifiers depend on the container. Interface members may use protected,
        // internal, public and abstract, and ParseModifiers then adds Abstract and defaults them
        // to Public. Struct members lose abstract, virtual, override, protected and new. Class
        // members get the full set, which ParseModifiers recognises to reject private virtual or
        // abstract members.
        var defaultPropertyModifiers = isExtensionProperty ? Modifiers.None : isInterface ? Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract : isValueType ? Modifiers.Private | Modifiers.Internal | Modifiers.Public | Modifiers.Static : Modifiers.Private | Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override | Modifiers.New | Modifiers.Static;
        if (!ParseModifiers(root, defaultPropertyModifiers, out var modifiers))
          return;
        if (!CheckAbstractMemberParentIsAbstract(identNode, type, modifiers))
          return;
        if (!CheckStaticClassHasStaticMembers(identNode, type, modifiers))
          return;

        var property = new ScriptPropertyInfo(parent, name, propType, modifiers);
        property.SetPos(identNode);
        if (!CreatePropertyAccessors(prop, property))
          return;

        // This runs after the accessors are created because SetAutoProperty is only called there.
        if (!CheckAbstractPropertyIsAuto(identNode, property))
          return;

        // Keying the cache by the declaration node lets the second pass find the same property
        // object.
        _cache.AddProperty(root, property);
      }
      else if (pass == Pass.CreateMemberInitializers)
      {
        // If the first pass failed, nothing was cached and the error is already reported, so the
        // second pass skips the declaration silently.
        if (!_cache.GetProperty(root, out var property))
          return;

        ParsePropertyBodiesAndInitializer(prop, property);

        Check(property);
      }
    }

    /// <summary>
    /// Indexers are always named "Item", so isExtensionProperty is always false here and the
    /// extension branch of the modifier choice is never taken.
    /// </summary>
    void ParseIndexPropertyDeclaration(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      var prop = root.GetNode("index_property_declaration");
      var identNode = prop.GetNode("ident");

      if (pass == Pass.CreateMemberDefinitions)
      {
        string name = "Item";
        var type = parent as TypeInfo;
        bool isExtensionProperty = name.Contains(".");
        bool isValueType = type.IsValueType;
        bool isInterface = type.IsInterface;

        // A non-property member named Item conflicts outright. Other indexers conflict only when
        // parameter lists are the same, which lets indexers be overloaded by parameters.
        if (!CheckExistingMembersNotOfType<PropertyInfo>(identNode, parent, name, SearchFlags.All))
          return;
        // Parameters must be parsed before the overload check, which compares them.
        if (!ParseParameters(prop, parent, out var parameters))
          return;
        if (!CheckExistingMembersWithSameNameAndParameters<PropertyInfo>(identNode, parent, name, parameters, SearchFlags.All))
          return;
        if (!ParseType(root.GetNode("type"), parent, out var propType))
          return;

        var defaultPropertyModifiers = isExtensionProperty ? Modifiers.None : isInterface ? Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract : isValueType ? Modifiers.Private | Modifiers.Internal | Modifiers.Public | Modifiers.Static : Modifiers.Private | Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override | Modifiers.New | Modifiers.Static;
        if (!ParseModifiers(root, defaultPropertyModifiers, out var modifiers))
          return;
        if (!CheckAbstractMemberParentIsAbstract(identNode, type, modifiers))
          return;
        if (!CheckStaticClassHasStaticMembers(identNode, type, modifiers))
          return;
        // The result of CheckParameters does not stop creation; the indexer is built either way.
        CheckParameters(parameters);

        var property = new ScriptPropertyInfo(parent, name, propType, modifiers);
        // Parameters are attached before the accessors are created.
        property.AssignParameters(parameters);
        property.SetPos(identNode);
        if (!CreatePropertyAccessors(prop, property))
          return;

        if (!CheckAbstractPropertyIsAuto(identNode, property))
          return;

        _cache.AddProperty(root, property);
      }
      else if (pass == Pass.CreateMemberInitializers)
      {
        if (!_cache.GetProperty(root, out var property))
          return;

        ParsePropertyBodiesAndInitializer(prop, property);

        Check(property);
      }
    }

    /// <summary>
    /// Pass-dependent struct handler. CreateTypeDefinitions creates or reuses the type and caches
    /// it. Later passes fetch it from the cache. CreateMemberDefinitions also binds its interfaces.
    /// </summary>
    ScriptTypeInfo ParseStructDefinition(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      var classDef = root.GetNode("struct_definition");
      var identNode = classDef.GetNode("ident");
      ScriptTypeInfo type;
      string name;

      if (pass == Pass.CreateTypeDefinitions)
      {
        name = identNode.Text;
        var existingType = FindItem(parent, name, SearchFlags.All);
        // The return value is ignored here. If a modifier is rejected, parsing continues with the
        // modifiers gathered before the error.
        ParseModifiers(root, Modifiers.Partial | Modifiers.Public | Modifiers.Internal | Modifiers.Protected | Modifiers.Private, out var modifiers);
        // An existing member with this name is only accepted when both declarations make up a
        // partial type.
        if (!CheckExistingMemberIsNotTypeOrPartialType(identNode, existingType, true, false, (modifiers & Modifiers.Partial) != 0))
          return null;

        // A partial declaration seen before is reused and its modifiers merged. Otherwise a new
        // type is created and registered with the type system.
        type = existingType as ScriptTypeInfo;
        if (type == null)
        {
          type = new ScriptTypeInfo(parent, name, modifiers, true, false);
          type.SetPos(identNode);
          type.TypeSystem().Types.Add(type);
        }
        else
          CheckAndSetPartialTypeModifiers(identNode, type, modifiers);

        // Every partial declaration node is cached against the same type object, so each one's
        // members are added to it in later passes.
        _cache.AddStruct(root, type);
        return type;
      }

      // Returns null in later passes when the type-definition pass did not cache this node, for
      // example after a conflict error.
      if (!_cache.GetStruct(root, out type))
        return null;

      if (pass == Pass.CreateMemberDefinitions)
      {
        if (!ParseBaseInterfaces(classDef, parent, out var baseInterfaces))
          return null;
        // Structs get no base class (null is passed), only the parsed interfaces.
        if (!SetAndCheckBaseClass(identNode, type, null, baseInterfaces))
          return null;
      }

      return type;
    }

    /// <summary>
    /// Called on every pass. Each kind of definition handles pass filtering itself, except
    /// delegates, which are only parsed in CreateDelegates. Members are walked only when the
    /// definition step returns a type.
    /// </summary>
    void ParseTypeDeclaration(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      foreach (var typeDecl in root.GetNodes("type_declaration"))
      {
        if (typeDecl.HasNode("class_definition"))
        {
          var type = ParseClassDefinition(typeDecl, parent, pass);
          if (type != null)
            ParseClassMembers(typeDecl.GetNode("class_definition"), type, pass);
        }
        else if (typeDecl.HasNode("struct_definition"))
        {
          var type = ParseStructDefinition(typeDecl, parent, pass);
          if (type != null)
            ParseClassMembers(typeDecl.GetNode("struct_definition"), type, pass);
        }
        else if (typeDecl.HasNode("interface_definition"))
        {
          var iface = ParseInterfaceDefinition(typeDecl, parent, pass);
          if (iface != null)
            ParseInterfaceMembers(typeDecl.GetNode("interface_definition"), iface, pass);
        }
        else if (typeDecl.HasNode("enum_definition"))
        {
          var enm = ParseEnumDefinition(typeDecl, parent, pass);
          if (enm != null)
            ParseEnumMembers(typeDecl, enm, pass);
        }
        else if (typeDecl.HasNode("delegate_definition"))
        {
          if (pass == Pass.CreateDelegates)
            ParseDelegateDefinition(typeDecl, parent);
        }
      }
    }

    /// <summary>
    /// Unknown text maps to None.
    /// </summary>
    Modifiers ParseModifier(string name)
    {
      switch (name)
      {
        case "private": return Modifiers.Private;
        case "protected": return Modifiers.Protected;
        case "internal": return Modifiers.Internal;
        case "public": return Modifiers.Public;
        case "abstract": return Modifiers.Abstract;
        case "virtual": return Modifiers.Virtual;
        case "override": return Modifiers.Override;
        case "new": return Modifiers.New;
        case "static": return Modifiers.Static;
        case "readonly": return Modifiers.Readonly;
        case "partial": return Modifiers.Partial;
        case "sealed": return Modifiers.Sealed;
      }
      return Modifiers.None;
    }

    /// <summary>
    /// Collects written modifiers into flags, checks them against `allowed` and against each other,
    /// then applies defaults for the interface and extension contexts.
    /// </summary>
    bool ParseModifiers(Ast.NodeInfo root, Modifiers allowed, out Modifiers parsed)
    {
      parsed = Modifiers.None;
      foreach (var cur in root.GetNodes("modifier"))
      {
        string modifier = cur.Text;
        var op = ParseModifier(modifier);
        // An unknown word becomes None, and `allowed & None` is always 0, so unknown words are
        // reported as cs87 as well.
        if ((allowed & op) == 0)
        {
          Error(cur, "cs87", modifier);
          return false;
        }
        // A repeated modifier such as `public public` reports cs88.
        if ((parsed & op) != 0)
        {
          Error(cur, "cs88", modifier);
          return false;
        }
        parsed |= op;
      }
      var access = parsed & (Modifiers.Private | Modifiers.Protected | Modifiers.Internal | Modifiers.Public);
      // Only one access keyword, or exactly `protected internal`, is accepted. `public private` or
      // `private protected` gives cs89.
      if (access != 0 && access != Modifiers.Private && access != Modifiers.Protected && access != Modifiers.Internal && access != Modifiers.Public && access != (Modifiers.Protected | Modifiers.Internal))
      {
        Error(root, "cs89");
        return false;
      }

      var inheritance = parsed & (Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override);
      // Virtual with override, with or without abstract, reports cs90. Abstract with virtual
      // reports cs91 below. Abstract with override passes.
      if (inheritance == (Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override) || inheritance == (Modifiers.Virtual | Modifiers.Override))
      {
        Error(root, "cs90");
        return false;
      }
      if (inheritance == (Modifiers.Abstract | Modifiers.Virtual))
      {
        Error(root, "cs91");
        return false;
      }
      if ((parsed & Modifiers.New) != 0 && (parsed & Modifiers.Override) != 0)
      {
        Error(root, "cs90");
        return false;
      }

      // Comparing against the exact class-member set identifies the class context. There, a
      // virtual or abstract member that is private or has no access keyword (private by default)
      // reports cs92.
      if (allowed == (Modifiers.Private | Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override | Modifiers.New | Modifiers.Static))
      {
        bool isVirtualOrAbstract = (parsed & Modifiers.Virtual) != 0 || (parsed & Modifiers.Abstract) != 0;
        bool isPrivate = access == Modifiers.Private || access == Modifiers.None;
        if (isVirtualOrAbstract && isPrivate)
        {
          Error(root, "cs92");
          return false;
        }
      }

      // The exact interface-member set identifies interface members. They are always abstract and
      // default to public when no access is written.
      if (allowed == (Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract))
      {
        parsed |= Modifiers.Abstract;
        if (access == Modifiers.None)
          parsed |= Modifiers.Public;
      }

      // With nothing allowed (extension properties), any written modifier already failed above, so
      // the result is always exactly Public.
      if (allowed == Modifiers.None)
        parsed = Modifiers.Public;

      return true;
    }

    /// <summary>
    /// Resolves a dotted name one part at a time. Only the first part may search enclosing
    /// namespaces; later parts are looked up inside the namespace just found. For `A.B`, A may be
    /// found in an outer namespace, but B only inside A. An unresolved part reports cs69 and
    /// returns null.
    /// </summary>
    Namespace ParseNamespace(Ast.NodeInfo root, Namespace rootNs, bool searchInParent, bool createIfNotFound)
    {
      foreach (var identNode in root.GetNodes("ident"))
      {
        rootNs = rootNs.FindSimpleNamespace(identNode.Text, searchInParent, createIfNotFound);
        if (rootNs == null)
        {
          Error(identNode, "cs69", identNode.Text);
          return null;
        }
        searchInParent = false;
      }
      return rootNs;
    }

    void ParseNamespaces(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      foreach (var n in root.GetNodes("namespace_declaration"))
      {
        // Namespace declarations create missing namespaces, then walk their contents with the
        // namespace as parent.
        var ns = ParseNamespace(n, parent as Namespace, false, true);
        if (ns != null)
          WalkTree(n, ns, pass);
      }
    }

    /// <summary>
    /// Using directives never create namespaces. Unresolved ones are reported and skipped, and the
    /// resolved list is cached for this root node.
    /// </summary>
    void ResolveUsings(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      var usings = new List<Namespace>();
      foreach (var child in root.GetNodes("using_directive"))
      {
        var ns = ParseNamespace(child, parent as Namespace, true, false);
        if (ns != null)
        {
          usings.Add(ns);
        }
      }
      _cache.AddUsing(root, usings.ToArray());
    }

    /// <summary>
    /// Does nothing until the ResolveUsings pass is over. It then clears the namespace's usings
    /// before applying this root's cached list, so usings from another root are not kept.
    /// </summary>
    void ApplyUsings(Ast.NodeInfo root, RuntimeObject parent, Pass pass)
    {
      if (pass <= Pass.ResolveUsings)
        return;

      var ns = parent as Namespace;
      if (ns != null)
      {
        ns.Usings = null;
        if (_cache.GetUsing(root, out var usings))
          ns.Usings = usings;
      }
    }

    /// <summary>
    /// Lower numbers bind tighter. In `a + b * c`, Mul (0) ranks before Addition (1), and LogicalOr
    /// (9) binds loosest. Any operator not listed throws.
    /// </summary>
    internal static int GetPriority(BinaryOp op)
    {
      switch (op)
      {
        case BinaryOp.Mul:
        case BinaryOp.Div:
        case BinaryOp.Mod:
          return 0;
        case BinaryOp.Addition:
        case BinaryOp.Subtract:
          return 1;
        case BinaryOp.Shl:
        case BinaryOp.Shr:
          return 2;
        case BinaryOp.LessThan:
        case BinaryOp.LessOrEqual:
        case BinaryOp.GreaterThan:
        case BinaryOp.GreaterOrEqual:
          return 3;
        case BinaryOp.Equal:
        case BinaryOp.NotEqual:
          return 4;
        case BinaryOp.BitwiseAnd:
          return 5;
        case BinaryOp.BitXor:
          return 6;
        case BinaryOp.BitOr:
          return 7;
        case BinaryOp.LogicalAnd:
          return 8;
        case BinaryOp.LogicalOr:
          return 9;
      }
      throw new ArgumentOutOfRangeException(nameof(op));
    }

    /// <summary>
    /// Returns null for text that is not a binary operator, including assignment operators and
    /// `??`.
    /// </summary>
    static BinaryOp? GetBinaryOp(string op)
    {
      switch (op)
      {
        case "+": return BinaryOp.Addition;
        case "-": return BinaryOp.Subtract;
        case "*": return BinaryOp.Mul;
        case "/": return BinaryOp.Div;
        case "%": return BinaryOp.Mod;
        case "&": return BinaryOp.BitwiseAnd;
        case "|": return BinaryOp.BitOr;
        case "^": return BinaryOp.BitXor;
        case "<<": return BinaryOp.Shl;
        case ">>": return BinaryOp.Shr;
        case "&&": return BinaryOp.LogicalAnd;
        case "||": return BinaryOp.LogicalOr;
        case "==": return BinaryOp.Equal;
        case "!=": return BinaryOp.NotEqual;
        case "<": return BinaryOp.LessThan;
        case "<=": return BinaryOp.LessOrEqual;
        case ">": return BinaryOp.GreaterThan;
        case ">=": return BinaryOp.GreaterOrEqual;
      }
      return null;
    }

    /// <summary>
    /// Unary `+` maps to Noop. `++` and `--` map only to the prefix forms.
    /// </summary>
    static UnaryOp? GetUnaryOp(string op)
    {
      switch (op)
      {
        case "+": return UnaryOp.Noop;
        case "-": return UnaryOp.Neg;
        case "++": return UnaryOp.PreIncr;
        case "--": return UnaryOp.PreDecr;
        case "~": return UnaryOp.Complement;
        case "!": return UnaryOp.LogicNot;
      }
      return null;
    }

    static bool IsSimpleAssignment(string op)
    {
      return op == "=";
    }

    static bool IsNullCoalescingAssignment(string op)
    {
      return op == "??=";
    }

    /// <summary>
    /// Maps compound assignments to their binary operator; shift-assignments are not recognised.
    /// When it returns false, assignmentOp is Equal and only the return value should be used.
    /// </summary>
    static bool IsCompoundAssignment(string op, out BinaryOp assignmentOp)
    {
      switch (op)
      {
        case "+=": assignmentOp = BinaryOp.Addition; return true;
        case "-=": assignmentOp = BinaryOp.Subtract; return true;
        case "*=": assignmentOp = BinaryOp.Mul; return true;
        case "/=": assignmentOp = BinaryOp.Div; return true;
        case "%=": assignmentOp = BinaryOp.Mod; return true;
        case "&=": assignmentOp = BinaryOp.BitwiseAnd; return true;
        case "|=": assignmentOp = BinaryOp.BitOr; return true;
        case "^=": assignmentOp = BinaryOp.BitXor; return true;
      }
      assignmentOp = BinaryOp.Equal;
      return false;
    }

    /// <summary>
    /// An empty or unknown modifier text gives None.
    /// </summary>
    ParameterModifier GetParameterModifier(string name)
    {
      switch (name)
      {
        case "in": return ParameterModifier.In;
        case "out": return ParameterModifier.Out;
        case "ref": return ParameterModifier.Ref;
      }
      return ParameterModifier.None;
    }

    /// <summary>
    /// Compares position by position on type and ref/out/in modifier only. `(int a)` matches `(int
    /// b = 1)`, but `(int a)` does not match `(ref int a)`.
    /// </summary>
    bool ParametersMatch(List<Parameter> params1, List<Parameter> params2)
    {
      if (params1.Count != params2.Count)
        return false;

      for (int i = 0; i < params1.Count; i++)
      {
        if (params1[i].Type != params2[i].Type || params1[i].Modifier != params2[i].Modifier)
          return false;
      }
      return true;
    }

    Parameter ParseFixedParameter(Ast.NodeInfo root, RuntimeObject parent)
    {
      if (!ParseType(root.GetNode("type"), parent, out var type))
        return null;

      var modifier = GetParameterModifier(root.GetNode("modifier").Text);

      var identNode = root.GetNode("ident");
      string name = identNode.Text;
      bool hasDefaultValue = false;
      object defaultValue = null;
      var defValExpr = root.GetNode("expression");
      if (!defValExpr.IsNull)
      {
        // A default value must be constant and implicitly assignable to the parameter type. On
        // error the parameter is still created, only without a default.
        var expr = ParseExpression(defValExpr, parent);

        if (!expr.IsConstant)
          expr.Error("cs62");
        else if (!type.IsImplicitlyAssignableFrom(expr))
          expr.Error("cs63", expr.Type.GetName(), type.GetName());
        else
        {
          hasDefaultValue = true;
          // The constant is converted from its expression's type code to the parameter type's
          // code, so the stored default has the declared type rather than the literal's type.
          defaultValue = OpHelper.ExplicitCast(type.NullableTypeCodeOrEnum, expr.Type.NullableTypeCode, expr.GetValue(null));
        }
      }

      var decl = new Parameter(parent, name, type, false, modifier, hasDefaultValue, defaultValue);
      decl.SetPos(identNode);

      return decl;
    }

    /// <summary>
    /// A `params` parameter is flagged as the array parameter and never has a modifier or a default
    /// value.
    /// </summary>
    Parameter ParseParamsParameter(Ast.NodeInfo root, RuntimeObject parent)
    {
      if (!ParseType(root.GetNode("type"), parent, out var type))
        return null;

      var identNode = root.GetNode("ident");
      string name = identNode.Text;

      var decl = new Parameter(parent, name, type, true, ParameterModifier.None, false, null);
      decl.SetPos(identNode);

      return decl;
    }

    /// <summary>
    /// Parameters are owned by a temporary member because the real member does not exist yet.
    /// `parameters` is that member's own list, so it fills as parsing goes on and keeps the
    /// parameters parsed so far if one fails. Source order is kept.
    /// </summary>
    bool ParseParameters(Ast.NodeInfo root, RuntimeObject parent, out List<Parameter> parameters)
    {
      var parameterizedMember = new DummyParameterizedMember(parent);
      parameters = parameterizedMember.Parameters;
      foreach (var child in root.GetNodes())
      {
        if (child.Name == "fixed_parameter")
        {
          var decl = ParseFixedParameter(child, parameterizedMember);
          if (decl == null)
            return false;
          parameterizedMember.Parameters.Add(decl);
        }
        else if (child.Name == "parameter_array")
        {
          var decl = ParseParamsParameter(child, parameterizedMember);
          if (decl == null)
            return false;
          parameterizedMember.Parameters.Add(decl);
        }
      }
      return true;
    }

    /// <summary>
    /// Creates a break statement, records its source position and runs Check on it before returning
    /// it.
    /// </summary>
    BreakStatement ParseBreakStatement(Ast.NodeInfo root, RuntimeObject parent)
    {
      var statement = new BreakStatement(parent);
      statement.SetPos(root);
      Check(statement);
      return statement;
    }
  }
}
