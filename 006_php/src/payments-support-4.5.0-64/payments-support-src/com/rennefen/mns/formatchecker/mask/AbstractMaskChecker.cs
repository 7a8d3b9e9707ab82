/*
 * Base class for mask checkers. A subclass implements check and sets errorMsg when it fails.
 * checkValue turns that result into null for a pass or the error text for a fail. mask and
 * maskDescription start empty and are filled by subclass constructors.
 */
using System;
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.formatchecker.intf;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker.mask
{
    [Implements(new string[] { "com.rennefen.mns.formatchecker.intf.IMaskChecker" })]
    public abstract class AbstractMaskChecker : java.lang.Object, IMaskChecker
    {
        public abstract bool check(string str);

        protected internal string errorMsg = "";

        protected internal string mask = "";

        protected internal string maskDescription = "";

        public virtual string getMaskDescription()
        {
            return maskDescription;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 186, 140, 120, 135 })]
        public virtual string checkValue(string val)
        {
            if (!check(val))
            {
                // An empty value passes when the requisite under check has type 1. That type comes
                // from the static field that MNSRequisite.checkValue sets just before calling
                // here.
                if (java.lang.String.instancehelper_length(val) == 0 && MNSRequisite.CurrentRequisiteType == 1)
                {
                    return null;
                }
                return errorMsg;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 164, 104, 107, 107, 107 })]
        public AbstractMaskChecker()
        {
        }

        public virtual string getErrorMessage()
        {
            return errorMsg;
        }

        public virtual string getMask()
        {
            return mask;
        }
    }
}
