// Stand-in for Mozilla Rhino (org.mozilla.javascript): Context, Scriptable, Script and ScriptableObject as 006_php
// calls them, running the scripts on Jint. Host objects' jsFunction_X methods are reachable from JS as X.
using System;
using System.Reflection;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using G = System.Collections.Generic;

namespace org.mozilla.javascript
{
    public interface Scriptable { void put(string name, Scriptable start, object value); }
    public interface Script { object exec(Context cx, Scriptable scope); }

    /// <summary>Ошибка разбора или выполнения скрипта (в Rhino - EvaluatorException/EcmaError).</summary>
    public class EvaluatorException : java.lang.RuntimeException { public EvaluatorException(string m, Exception c) : base(m, c) { } }

    [Serializable]
    public abstract class ScriptableObject : Scriptable
    {
        protected ScriptableObject() { }
        protected ScriptableObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { }
        public abstract string getClassName();

        /// <summary>
        /// Only the top-level scope accepts put, and other host objects throw, while Rhino's
        /// ScriptableObject stores the property on any object.
        /// </summary>
        public virtual void put(string name, Scriptable start, object value)
        {
            var g = this as TopLevel;
            if (g == null) throw new NotSupportedException("put в объект " + getClassName());
            g.engine.SetValue(name, g.ToJs(value));
        }

        /// <summary>
        /// Only registers the class for newObject, while Rhino also puts a constructor in the scope
        /// so scripts can create the class with new.
        /// </summary>
        public static void defineClass(Scriptable scope, Type type)
        {
            var proto = (ScriptableObject)Activator.CreateInstance(type, true);
            ((TopLevel)scope).classes[proto.getClassName()] = type;
        }
    }

    /// <summary>Глобальная область видимости: движок Jint и определённые в нём классы.</summary>
    internal sealed class TopLevel : ScriptableObject
    {
        internal readonly Engine engine = new Engine();
        internal readonly G.Dictionary<string, Type> classes = new G.Dictionary<string, Type>();
        public override string getClassName() { return "global"; }

        internal JsValue ToJs(object value)
        {
            var host = value as ScriptableObject;
            if (host == null || host is TopLevel) return JsValue.FromObject(engine, value);
            var o = new JsObject(engine);
            foreach (var m in host.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only jsFunction_ methods are exposed, while Rhino also turns jsGet_ and jsSet_
                // methods into properties.
                if (!m.Name.StartsWith("jsFunction_")) continue;
                var method = m;
                string name = m.Name.Substring("jsFunction_".Length);
                o.Set(name, new ClrFunction(engine, name, (thiz, args) => Call(host, method, args)));
            }
            return o;
        }

        private JsValue Call(object host, MethodInfo m, JsValue[] args)
        {
            var ps = m.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var a = i < args.Length ? args[i] : JsValue.Undefined;
                var t = ps[i].ParameterType;
                // преобразования аргументов как у FunctionObject Rhino: undefined -> "undefined"
                values[i] = t == typeof(string) ? (object)Jint.Runtime.TypeConverter.ToString(a)
                    : t == typeof(bool) ? Jint.Runtime.TypeConverter.ToBoolean(a)
                    : t == typeof(int) ? Jint.Runtime.TypeConverter.ToInt32(a)
                    : t == typeof(double) ? (object)Jint.Runtime.TypeConverter.ToNumber(a)
                    : a.ToObject();
            }
            object r;
            try { r = m.Invoke(host, values); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            return m.ReturnType == typeof(void) ? JsValue.Undefined : JsValue.FromObject(engine, r);
        }
    }

    internal sealed class CompiledScript : Script
    {
        private readonly Prepared<Acornima.Ast.Script> prepared;
        internal CompiledScript(Prepared<Acornima.Ast.Script> prepared) { this.prepared = prepared; }

        public object exec(Context cx, Scriptable scope)
        {
            JsValue v;
            try { v = ((TopLevel)scope).engine.Evaluate(prepared); }
            catch (JintException e) { throw new EvaluatorException(e.Message, e); }
            if (v.IsBoolean()) return java.lang.Boolean.valueOf(v.AsBoolean());
            if (v.IsString()) return v.AsString();
            // Undefined gives null here, while Rhino returns Undefined.instance.
            if (v.IsUndefined() || v.IsNull()) return null;
            return v.ToObject();
        }
    }

    public sealed class Context
    {
        [ThreadStatic] private static Context current;
        private int depth;

        public static Context enter()
        {
            if (current == null) current = new Context();
            current.depth++;
            return current;
        }

        public static void exit()
        {
            if (current == null) throw new InvalidOperationException("Context.exit() без Context.enter()");
            if (--current.depth == 0) current = null;
        }

        public ScriptableObject initStandardObjects() { return new TopLevel(); }

        public Scriptable newObject(Scriptable scope, string className, object[] args)
        {
            Type type;
            if (!((TopLevel)scope).classes.TryGetValue(className, out type)) throw new EvaluatorException("Класс " + className + " не определён", null);
            var o = Activator.CreateInstance(type, true);
            var ctor = type.GetMethod("jsConstructor");
            if (ctor != null) ctor.Invoke(o, args);
            return (Scriptable)o;
        }

        /// <summary>
        /// The level is ignored, while in Rhino it chooses between interpreting and compiling.
        /// </summary>
        public void setOptimizationLevel(int level) { }

        /// <summary>
        /// lineno and securityDomain are ignored, while Rhino counts error line numbers from
        /// lineno.
        /// </summary>
        public Script compileString(string source, string sourceName, int lineno, object securityDomain)
        {
            try { return new CompiledScript(Engine.PrepareScript(source, sourceName)); }
            catch (Exception e) { throw new EvaluatorException(sourceName + ": " + e.Message, e); }
        }
    }
}
