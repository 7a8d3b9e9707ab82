/*
 * Exposes form-checker operations to JavaScript condition scripts through Rhino. Rhino's naming
 * convention maps jsConstructor to the script constructor and each jsFunction_ method to a script
 * function named by the rest of the method name. The constructor must run first, because every
 * method except the two value tests uses the stored checker.
 */
using System;
using IMNSFormChecker = com.rennefen.mns.formatchecker.intf.IMNSFormChecker;
using ScriptableObject = org.mozilla.javascript.ScriptableObject;

namespace com.rennefen.mns.formatchecker.script
{
[Serializable]
public class MNSConditionJSHelper : ScriptableObject
{
    protected internal com.rennefen.mns.formatchecker.intf.IMNSFormChecker checker;

    public MNSConditionJSHelper()
    {
    }

    public virtual void jsConstructor(object checker)
    {
      // The cast throws InvalidCastException if the script passes anything other than an
      // IMNSFormChecker.
      this.checker = (IMNSFormChecker) checker;
    }

    public override string getClassName()
    {
      return "MNSConditionJSHelper";
    }

    public virtual string jsFunction_getValue(string name)
    {
      string res = checker.getReqValue(name);
      return res;
    }

    public virtual bool jsFunction_isEmpty(string val)
    {
      if (val == null) return true;
      return val.Length == 0;
    }

    // true - если есть
    public virtual bool jsFunction_isDefined(string val)
    {
      return val != null;
    }

    public virtual void jsFunction_logError(string err)
    {
      checker.logError(err);
    }

    public virtual void jsFunction_setValue(string req, string val)
    {
      checker.setReqValue(req, val);
    }
}
}
