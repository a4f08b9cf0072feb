/*
 * Describes one model property that pairs a public name with a vpmsName and adds its type, special
 * flags and default-computing mode. Setting the vpmsName splits it through SliceKey into a base
 * and a trailing bracketed or parenthesized suffix, whose inner text becomes the index.
 * RefreshNameWithPostFix carries that suffix over to the public name. Equality and hashing both
 * rest on name, vpmsName, index and type, and Clone reproduces every field.
 */
using System;

namespace Rentador.Vpms
{
    public class ModelProperty : ICloneable, IEquatable<ModelProperty>
    {
        private string name;
        private string vpmsName;
        private string indexFormat = string.Empty;
        private PropertyType type;
        private SpecialProperties specialProperties;
        private ComputingDefault computingDefault;
        private string vpmsNameBase;
        private string index;
        private string postFix;
        /// <summary>
        /// Starts as false, and code in the same assembly can also set it to null as a third state.
        /// </summary>
        private bool? initialized = false;
        
        public ModelProperty(string name, string vpmsName, PropertyType type, SpecialProperties specialProperties)
        {
            this.name = name;
            // Assigned through the property rather than the field so that base, postfix and index
            // are derived at once.
            this.VpmsName = vpmsName;
            this.type = type;
            this.specialProperties = specialProperties;
            this.computingDefault = ComputingDefault.OnlyWhenInitialize;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string VpmsName
        {
            get { return vpmsName; }
            set
            {
                vpmsName = value;
                // Example: "Premium[3]" gives base "Premium", postfix "[3]" and index "3", because
                // the Substring drops the first and last characters. "Rate(A)" gives index "A". A
                // name with no suffix leaves postfix empty and index null.
                SliceKey(vpmsName, out vpmsNameBase, out postFix);
                index = string.IsNullOrEmpty(postFix) ? null
                    : postFix.Substring(1, postFix.Length - 2);
            }
        }
        public string IndexFormat
        {
            get { return indexFormat; }
            internal set { indexFormat = value; }
        }

        public PropertyType Type
        {
            get { return type; }
            set { type = value; }
        }

        public SpecialProperties SpecialProperties
        {
            get { return specialProperties; }
            set { specialProperties = value; }
        }
        public ComputingDefault ComputingDefault
        {
            get { return computingDefault; }
            set { computingDefault = value; }
        }

        
        public string VpmsNameBase { get { return vpmsNameBase; } }
        public string Index { get { return index; } }
        public string PostFix { get { return postFix; } }
        public Nullable<bool> Initialized
        {
            get { return initialized; }
            internal set { initialized = value; }
        }
        public object Clone()
        {
            // The constructor re-derives base, postfix and index from vpmsName, and it resets
            // ComputingDefault, IndexFormat and Initialized, so those values are copied afterwards.
            ModelProperty mp = new ModelProperty(name, vpmsName, type, specialProperties);
            mp.computingDefault = this.computingDefault;
            mp.indexFormat = this.indexFormat;
            mp.initialized = this.initialized;
            return mp;
        }

        public void RefreshNameWithPostFix()
        {
            string nameBase;
            string postFix;
            
            // The name's own suffix goes into a local that shadows the field and is discarded, and
            // the field postfix from vpmsName is appended. Example: name "Total[1]" with vpmsName
            // "T[2]" becomes "Total[2]". If vpmsName has no suffix, the name just loses its
            // suffix.
            SliceKey(name, out nameBase, out postFix);
            name = nameBase + this.postFix;
        }

        /// <summary>
        /// Only a final ']' or ')' counts as a suffix, and the cut is made at the last matching
        /// opener, so "A[1][2]" yields base "A[1]" and postfix "[2]". A null or empty key passes
        /// through unchanged with an empty postfix.
        /// </summary>
        public static void SliceKey(string key, out string keyBase, out string postFix)
        {
            postFix = string.Empty;
            if (string.IsNullOrEmpty(key))
            {
                keyBase = key;
                return;
            }

            if (key.EndsWith(']'))
            {
                int lp = key.LastIndexOf('[');
                postFix = key.Substring(lp);
                keyBase = key.Remove(lp);
            }
            else if (key.EndsWith(')'))
            {
                int lp = key.LastIndexOf('(');
                postFix = key.Substring(lp);
                keyBase = key.Remove(lp);
            }
            else
                keyBase = key;
        }

        public override string ToString()
        {
            return string.Format("ModelProperty: PublicName='{0}', PrivateName='{1}'.",
                name ?? "?", vpmsName ?? "?");
           
        }
        
        public static bool operator ==(ModelProperty left, ModelProperty right)
        {
            // The casts to object keep these null tests from recursing into this operator.
            if ((object)left == null && (object)right == null) return true;
            else if ((object)left == null || (object)right == null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(ModelProperty left, ModelProperty right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The is-check is false for null, so Equals(null) returns false.
            if (!(obj is ModelProperty)) return false;
            return this.Equals((ModelProperty)obj);
        }

        public override int GetHashCode()
        {
            // Joins the same four fields that Equals compares, so equal instances hash alike. All
            // four can be changed after construction, so the hash changes with them.
            return string.Concat(this.name, ":::", vpmsName, ":::", index, ":::", type).GetHashCode();

        }

        public bool Equals(ModelProperty other)
        {
            if ((object)other == null) return false;
            // Two properties count as equal when name, vpmsName, index and type match.
            return name == other.name && vpmsName == other.vpmsName && index == other.index && type == other.type;
        }
    }
}
