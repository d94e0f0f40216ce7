// Stand-in for the MethodDecorator.Fody weaver package (which is not available here), written for
// this project. Fody runs it after compiling src/RalveRel.csproj (see src/FodyWeavers.xml).
//
// Every method carrying an attribute whose type implements
// MethodDecorator.Fody.Interfaces.IMethodDecorator gets its body rewritten to:
//
//     var d = new TheAttribute(<constructor args as written>);
//     d.Init(this /* null if static */, MethodBase.GetMethodFromHandle(method, declaringType),
//            new object[] { arg0, arg1, ... /* boxed */ });
//     d.OnEntry();
//     try { <original body; each `ret` becomes `store result; leave Exit`> }
//     catch (Exception e) { d.OnException(e); throw; /* rethrow: same exception */ }
//     Exit: d.OnExit(); return result;
//
// Several decorator attributes on one method are all applied (Init/OnEntry/OnExit/OnException run
// in attribute order). For async methods the attribute sits on the kickoff stub, which is woven
// like any other method; the compiler-generated MoveNext is left alone. Constructors are skipped
// (the instance is not usable before the base constructor call).
using System;
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    const string DecoratorInterface = "MethodDecorator.Fody.Interfaces.IMethodDecorator";

    MethodReference getMethodFromHandle;
    MethodReference getTypeFromHandle;
    TypeReference exceptionType;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "netstandard";
        yield return "mscorlib";
    }

    public override void Execute()
    {
        getMethodFromHandle = ModuleDefinition.ImportReference(
            FindTypeDefinition("System.Reflection.MethodBase").Methods.Single(m =>
                m.Name == "GetMethodFromHandle" && m.Parameters.Count == 2));
        getTypeFromHandle = ModuleDefinition.ImportReference(
            FindTypeDefinition("System.Type").Methods.Single(m => m.Name == "GetTypeFromHandle"));
        exceptionType = ModuleDefinition.ImportReference(FindTypeDefinition("System.Exception"));

        var count = 0;
        foreach (var type in ModuleDefinition.GetTypes()) // nested types included
        {
            foreach (var method in type.Methods.ToList())
            {
                var decorators = method.CustomAttributes
                    .Select(a => (attribute: a, iface: FindDecoratorInterface(a.AttributeType)))
                    .Where(x => x.iface != null)
                    .ToList();
                if (decorators.Count == 0)
                    continue;
                if (decorators.Any(d => d.attribute.HasProperties || d.attribute.HasFields))
                    throw new WeavingException($"MethodDecorator: named arguments on a decorator attribute of {method.FullName} are not supported.");
                if (!method.HasBody || method.IsConstructor)
                {
                    WriteWarning($"MethodDecorator: cannot decorate {method.FullName} (abstract, extern or constructor); skipped.");
                    continue;
                }
                Weave(method, decorators);
                count++;
            }
        }
        WriteInfo($"MethodDecorator: decorated {count} method(s).");
    }

    // The IMethodDecorator interface implemented by the attribute type (or a base type), or null.
    static TypeDefinition FindDecoratorInterface(TypeReference attributeType)
    {
        for (var type = SafeResolve(attributeType); type != null; type = SafeResolve(type.BaseType))
        {
            foreach (var impl in type.Interfaces)
            {
                var found = FindInInterface(SafeResolve(impl.InterfaceType));
                if (found != null)
                    return found;
            }
        }
        return null;
    }

    static TypeDefinition FindInInterface(TypeDefinition iface)
    {
        if (iface == null)
            return null;
        if (iface.FullName == DecoratorInterface)
            return iface;
        return iface.Interfaces.Select(i => FindInInterface(SafeResolve(i.InterfaceType))).FirstOrDefault(i => i != null);
    }

    static TypeDefinition SafeResolve(TypeReference type)
    {
        if (type == null)
            return null;
        try { return type.Resolve(); }
        catch (AssemblyResolutionException) { return null; }
    }

    MethodReference InterfaceMethod(TypeDefinition iface, string name) =>
        ModuleDefinition.ImportReference(iface.Methods.Single(m => m.Name == name));

    void Weave(MethodDefinition method, List<(CustomAttribute attribute, TypeDefinition iface)> decorators)
    {
        var body = method.Body;
        body.SimplifyMacros();
        body.InitLocals = true;
        var il = body.GetILProcessor();
        var originalFirst = body.Instructions[0];
        var scope = method.DebugInformation?.Scope;
        var scopeFromStart = scope != null && !scope.Start.IsEndOfMethod && scope.Start.Offset == 0;
        var returnsValue = method.ReturnType.MetadataType != MetadataType.Void;
        var resultVar = returnsValue ? new VariableDefinition(method.ReturnType) : null;
        if (resultVar != null)
            body.Variables.Add(resultVar);

        // Labels placed at the end: catch handler start, and the normal exit block.
        var catchStart = Instruction.Create(OpCodes.Stloc, new VariableDefinition(exceptionType));
        body.Variables.Add((VariableDefinition)catchStart.Operand);
        var exitStart = Instruction.Create(OpCodes.Nop);

        // Original returns become "store result; leave Exit". The ret instruction object is reused
        // so branches and handler boundaries pointing at it stay valid. `tail.` prefixes would now
        // precede a non-ret, so they are dropped.
        foreach (var instruction in body.Instructions.ToList())
        {
            if (instruction.OpCode == OpCodes.Tail)
            {
                instruction.OpCode = OpCodes.Nop;
                instruction.Operand = null;
            }
            else if (instruction.OpCode == OpCodes.Ret)
            {
                var leave = Instruction.Create(OpCodes.Leave, exitStart);
                if (returnsValue)
                {
                    instruction.OpCode = OpCodes.Stloc;
                    instruction.Operand = resultVar;
                    il.InsertAfter(instruction, leave);
                }
                else
                {
                    instruction.OpCode = OpCodes.Leave;
                    instruction.Operand = exitStart;
                }
            }
        }

        // An existing handler that ran to the end of the method must not swallow what we append.
        foreach (var handler in body.ExceptionHandlers)
        {
            if (handler.TryEnd == null) handler.TryEnd = catchStart;
            if (handler.HandlerEnd == null) handler.HandlerEnd = catchStart;
        }

        // Prologue: create each decorator, Init it, then OnEntry.
        var prologue = new List<Instruction>();
        var decoratorVars = new List<(VariableDefinition variable, TypeDefinition iface)>();
        foreach (var (attribute, iface) in decorators)
        {
            var variable = new VariableDefinition(ModuleDefinition.ImportReference(attribute.AttributeType));
            body.Variables.Add(variable);
            decoratorVars.Add((variable, iface));

            foreach (var arg in attribute.ConstructorArguments)
                LoadArgument(prologue, arg);
            prologue.Add(Instruction.Create(OpCodes.Newobj, ModuleDefinition.ImportReference(attribute.Constructor)));
            prologue.Add(Instruction.Create(OpCodes.Stloc, variable));

            prologue.Add(Instruction.Create(OpCodes.Ldloc, variable));
            prologue.AddRange(LoadInstance(method));
            prologue.AddRange(LoadMethodBase(method));
            prologue.AddRange(LoadArgumentsArray(method));
            prologue.Add(Instruction.Create(OpCodes.Callvirt, InterfaceMethod(iface, "Init")));
        }
        foreach (var (variable, iface) in decoratorVars)
        {
            prologue.Add(Instruction.Create(OpCodes.Ldloc, variable));
            prologue.Add(Instruction.Create(OpCodes.Callvirt, InterfaceMethod(iface, "OnEntry")));
        }
        foreach (var instruction in prologue)
            il.InsertBefore(originalFirst, instruction);

        // catch (Exception e) { d.OnException(e); rethrow; }
        il.Append(catchStart);
        foreach (var (variable, iface) in decoratorVars)
        {
            il.Append(Instruction.Create(OpCodes.Ldloc, variable));
            il.Append(Instruction.Create(OpCodes.Ldloc, (VariableDefinition)catchStart.Operand));
            il.Append(Instruction.Create(OpCodes.Callvirt, InterfaceMethod(iface, "OnException")));
        }
        il.Append(Instruction.Create(OpCodes.Rethrow));

        // Exit: d.OnExit(); return result;
        il.Append(exitStart);
        foreach (var (variable, iface) in decoratorVars)
        {
            il.Append(Instruction.Create(OpCodes.Ldloc, variable));
            il.Append(Instruction.Create(OpCodes.Callvirt, InterfaceMethod(iface, "OnExit")));
        }
        if (returnsValue)
            il.Append(Instruction.Create(OpCodes.Ldloc, resultVar));
        il.Append(Instruction.Create(OpCodes.Ret));

        body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Catch)
        {
            CatchType = exceptionType,
            TryStart = originalFirst,
            TryEnd = catchStart,
            HandlerStart = catchStart,
            HandlerEnd = exitStart,
        });

        // Let the method's root debug scope cover the new prologue too.
        if (scopeFromStart)
            scope.Start = new InstructionOffset(body.Instructions[0]);

        body.OptimizeMacros();
    }

    // `this` (boxed for structs), or null for static methods.
    IEnumerable<Instruction> LoadInstance(MethodDefinition method)
    {
        if (method.IsStatic)
        {
            yield return Instruction.Create(OpCodes.Ldnull);
            yield break;
        }
        yield return Instruction.Create(OpCodes.Ldarg_0);
        if (method.DeclaringType.IsValueType)
        {
            var self = SelfType(method.DeclaringType);
            yield return Instruction.Create(OpCodes.Ldobj, self);
            yield return Instruction.Create(OpCodes.Box, self);
        }
    }

    // The declaring type as seen from inside itself: Foo<T> rather than the open Foo`1.
    static TypeReference SelfType(TypeDefinition type)
    {
        if (!type.HasGenericParameters)
            return type;
        var instance = new GenericInstanceType(type);
        foreach (var parameter in type.GenericParameters)
            instance.GenericArguments.Add(parameter);
        return instance;
    }

    // MethodBase.GetMethodFromHandle(ldtoken method, ldtoken declaringType)
    IEnumerable<Instruction> LoadMethodBase(MethodDefinition method)
    {
        var declaringType = SelfType(method.DeclaringType);
        MethodReference token = method;
        if (declaringType is GenericInstanceType)
        {
            token = new MethodReference(method.Name, method.ReturnType, declaringType)
            {
                HasThis = method.HasThis,
                ExplicitThis = method.ExplicitThis,
                CallingConvention = method.CallingConvention,
            };
            foreach (var parameter in method.Parameters)
                token.Parameters.Add(new ParameterDefinition(parameter.ParameterType));
            foreach (var parameter in method.GenericParameters)
                token.GenericParameters.Add(new GenericParameter(parameter.Name, token));
        }
        if (method.HasGenericParameters)
        {
            var instance = new GenericInstanceMethod(token);
            foreach (var parameter in method.GenericParameters)
                instance.GenericArguments.Add(parameter);
            token = instance;
        }
        yield return Instruction.Create(OpCodes.Ldtoken, token);
        yield return Instruction.Create(OpCodes.Ldtoken, declaringType);
        yield return Instruction.Create(OpCodes.Call, getMethodFromHandle);
    }

    // new object[] { arg0, arg1, ... } with value types boxed and ref/out parameters dereferenced.
    IEnumerable<Instruction> LoadArgumentsArray(MethodDefinition method)
    {
        yield return Instruction.Create(OpCodes.Ldc_I4, method.Parameters.Count);
        yield return Instruction.Create(OpCodes.Newarr, TypeSystem.ObjectReference);
        foreach (var parameter in method.Parameters)
        {
            yield return Instruction.Create(OpCodes.Dup);
            yield return Instruction.Create(OpCodes.Ldc_I4, parameter.Index);
            var type = parameter.ParameterType;
            if (type.IsPointer || type.IsFunctionPointer)
            {
                yield return Instruction.Create(OpCodes.Ldnull);
            }
            else
            {
                yield return Instruction.Create(OpCodes.Ldarg, parameter);
                if (type is ByReferenceType byRef)
                {
                    type = byRef.ElementType;
                    yield return Instruction.Create(OpCodes.Ldobj, type);
                }
                if (type.IsValueType || type.IsGenericParameter)
                    yield return Instruction.Create(OpCodes.Box, type);
            }
            yield return Instruction.Create(OpCodes.Stelem_Ref);
        }
    }

    // Pushes an attribute constructor argument as written (constant, string, typeof, enum, boxed).
    void LoadArgument(List<Instruction> il, CustomAttributeArgument arg)
    {
        var value = arg.Value;
        if (value is CustomAttributeArgument boxed) // argument passed to an object parameter
        {
            LoadArgument(il, boxed);
            if (IsValueType(boxed.Type))
                il.Add(Instruction.Create(OpCodes.Box, ModuleDefinition.ImportReference(boxed.Type)));
            return;
        }
        if (value == null)
        {
            il.Add(Instruction.Create(OpCodes.Ldnull));
            return;
        }
        if (value is CustomAttributeArgument[])
            throw new WeavingException("MethodDecorator: array arguments of decorator attributes are not supported.");
        switch (value)
        {
            case TypeReference type:
                il.Add(Instruction.Create(OpCodes.Ldtoken, ModuleDefinition.ImportReference(type)));
                il.Add(Instruction.Create(OpCodes.Call, getTypeFromHandle));
                break;
            case string s: il.Add(Instruction.Create(OpCodes.Ldstr, s)); break;
            case bool b: il.Add(Instruction.Create(OpCodes.Ldc_I4, b ? 1 : 0)); break;
            case char c: il.Add(Instruction.Create(OpCodes.Ldc_I4, c)); break;
            case long l: il.Add(Instruction.Create(OpCodes.Ldc_I8, l)); break;
            case ulong ul: il.Add(Instruction.Create(OpCodes.Ldc_I8, unchecked((long)ul))); break;
            case float f: il.Add(Instruction.Create(OpCodes.Ldc_R4, f)); break;
            case double d: il.Add(Instruction.Create(OpCodes.Ldc_R8, d)); break;
            case uint ui: il.Add(Instruction.Create(OpCodes.Ldc_I4, unchecked((int)ui))); break;
            default: il.Add(Instruction.Create(OpCodes.Ldc_I4, Convert.ToInt32(value))); break; // (s)byte, (u)short, int, enums
        }
    }

    static bool IsValueType(TypeReference type) => type.IsValueType || (SafeResolve(type)?.IsValueType ?? false);
}
