/*
 * Requires a collection to hold at least LowerBound items; values that are null or not an
 * ICollection pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalrilor.Runtime.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class ObjectCollectionCountValidatorAttribute : ValidationAttribute
    {
        public int LowerBound
        {
            get;
            set;
        }

        public override bool IsValid(object value)
        {
            ICollection collection = value as ICollection;
            if (collection == null)
            {
                return true;
            }

            // With the default LowerBound of zero every collection passes; for example, LowerBound
            // 1 rejects an empty list.
            return collection.Count >= this.LowerBound;
        }

    }
}
