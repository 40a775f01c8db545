/*
 * Assigns a new value through a ref only when it differs from the current one, and returns true
 * only in that case so the caller can react to the change.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    internal static class SetPropertyUtility
    {
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            // The four channels are compared exactly as floats, so even a tiny difference counts
            // as a change.
            if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetEquatableStruct<T>(ref T currentValue, T newValue)
            where T :IEquatable<T>
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }
        
        public static bool SetStruct<T>(ref T currentValue, T newValue)
            where T :struct
        {
            // Equality uses the struct's Equals(object) override.
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T:class
        {
            // Two nulls count as equal. A null current value with a non-null new value counts as a
            // change. Otherwise the current value's Equals decides.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }
    }
}
