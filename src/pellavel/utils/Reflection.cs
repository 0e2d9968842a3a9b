/*
 * Thin wrappers over System.Reflection: the runtime types of argument values, and a method lookup
 * by name, binding flags and exact parameter types.
 */
using System;
using System.Reflection;

namespace pellavel.utils {

public static class Reflection {

public static Type[] GetTypeArray(params object[] param) {
    return Type.GetTypeArray(param);
}

public static MethodInfo GetMethod(Type type, string name, Type[] types, BindingFlags bindFlags) {
    return type.GetMethod(name,
        bindFlags, null, types, null);
}

} // class Reflection

} // namespace pellavel
