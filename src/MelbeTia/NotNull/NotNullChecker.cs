using System.Collections.Generic;
using MelbeTia.Extensions;
using System;
using System.Reflection;
using UnityEngine;

namespace MelbeTia.NotNull
{
    public class NotNullChecker
    {
        /// <summary>
        /// Find all the erroring field names of a given source object
        /// </summary>
        /// <param name="sourceObject">Check ALL attached behaviours on a gameobject for anything with NotNull</param>
        public static List<NotNullViolation> FindErroringFields(GameObject sourceObject)
        {
            List<NotNullViolation> violations = new List<NotNullViolation>();

            // A slot whose script is missing comes back as a null entry and is skipped through the
            // exception caught below.
            MonoBehaviour[] mbs = sourceObject.GetComponents<MonoBehaviour>();
            for (int i = 0; i < mbs.Length; i++)
            {
                try
                {
                    // The field scan runs once here as a test and again below to collect the
                    // violations.
                    if (MonoBehaviourHasErrors(mbs[i]))
                    {
                        List<NotNullViolation> newViolations = FindErroringFields(mbs[i]);
                        violations.AddRange(newViolations);
                    }
                }
                catch (System.ArgumentNullException)
                {
                    continue;
                }
            }

            return violations;
        }

        /// <summary>
        /// Find all the erroring field names of a given source object
        /// </summary>
        private static List<NotNullViolation> FindErroringFields(MonoBehaviour sourceMB)
        {
            if (sourceMB == null)
            {
                throw new ArgumentNullException("MonoBehaviour is null. It likely references a script that's been deleted.");
            }

            List<NotNullViolation> violations = new List<NotNullViolation>();

            // Default flags mean only public fields are inspected, and only attributes of exactly
            // NotNullAttribute type match.
            List<FieldInfo> fis = sourceMB.GetType().GetFieldsWithAttributeFromType<NotNullAttribute>();
            foreach (FieldInfo fi in fis)
            {
                var val = fi.GetValue(sourceMB);
                // Equals(null) also catches Unity objects that are destroyed or unassigned, which
                // Unity reports as null though the reference is not.
                if (val == null || val.Equals(null))
                {

                    violations.Add(new NotNullViolation(fi, sourceMB));
                }
            }

            return violations;
        }

        /// <summary>
        /// Check if the given monobehaviour has errors
        /// Checks the passed in script for anything with [NotNull] attribute returning true if any are null
        /// </summary>
        private static bool MonoBehaviourHasErrors(MonoBehaviour mb)
        {
            return FindErroringFields(mb).Count > 0;
        }
    }
}
