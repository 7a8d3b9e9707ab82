/*
 * A HashSet of strings that upper-cases each string on add and on lookup, so "abc" and "ABC" count
 * as one element. Non-string keys go to the base lookup unchanged.
 */
using System;
using EditorBrowsable = System.ComponentModel.EditorBrowsableAttribute;
using EditorBrowsableState = System.ComponentModel.EditorBrowsableState;
using SignatureAttribute = IKVM.Attributes.SignatureAttribute;

namespace com.rennefen.mns.formatchecker.util
{
[Serializable]
[SignatureAttribute("Ljava/util/HashSet<Ljava/lang/String;>;")]
public class CaseInsensitiveHashSet : java.util.HashSet
{
    public CaseInsensitiveHashSet(int initialCapacity)
      : base(initialCapacity)
    {

    }

    public override bool contains(object key)
    {
      // add never stores null, so null can never be found.
      if (key == null)
        return false;

      if (!(key is string))
        return base.contains(key);

      string strKey = ((string)key).ToUpper();
      return base.contains(strKey);
    }

    public virtual bool add(string key)
    {
      if (key == null)
        return false;

      return base.add(key.ToUpper());
    }

    public CaseInsensitiveHashSet()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override bool add(object obj)
    {
      // The cast to string throws for non-string elements.
      return add((string)obj);
    }
}
}
