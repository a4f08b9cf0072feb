using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rentador.Vpms
{
    /// <summary>
    /// List of ModelProperty objects. It contains functions which create different ModelProperty collection based on the name or type of the properties.
    /// </summary>
    public class ModelPropertyList : IDisposable, IEnumerable<ModelProperty>
    {
        /// <summary>
        /// list keeps insertion order and duplicates, and bag counts how often each distinct
        /// property is in list. Every add and remove updates both. Count, ForEach and enumeration
        /// see duplicates, while Exists, Find and Contains see each property once.
        /// </summary>
        private readonly List<ModelProperty> list = new List<ModelProperty>();
        private readonly Dictionary<ModelProperty, int> bag = new Dictionary<ModelProperty, int>();
        /// <summary>
        /// These VPMS names are known only to ContainsVpmsName. They never enter list or bag, and
        /// they do not change Count.
        /// </summary>
        private readonly HashSet<string> otherVpmsProperties = new HashSet<string>();


        /// <summary>
        /// Constructor
        /// </summary>
        public ModelPropertyList()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="capacity">Initial capacity of the list and the bag.</param>
        public ModelPropertyList(int capacity)
        {
            // Field initializers run first, and a readonly field may still be assigned in a
            // constructor, so these replace them with presized collections.
            list = new List<ModelProperty>(capacity);
            bag = new Dictionary<ModelProperty, int>(capacity);
        }
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Both the properties and the extra names are emptied, and the object stays usable.
            otherVpmsProperties.Clear();
            Clear();
        }

        /// <summary>
        /// Add a property, that is existing in the model, but not included in the generator description xml. 
        /// With this function we can skip some "unused" or "problematic" model property.
        /// </summary>
        /// <param name="vpmsName">The VPMS name of the property.</param>
        public void Add(string vpmsName)
        {
            otherVpmsProperties.Add(vpmsName);
        }


        /// <summary>
        /// Merge the content of two PropertyLists.
        /// </summary>
        /// <param name="otherList">The other collection.</param>
        internal void Merge(ModelPropertyList otherList)
        {
            // Merge adds each distinct property at most once, because one added earlier in the
            // loop is already in bag. AddRange keeps duplicates.
            foreach (ModelProperty modelProperty in otherList)
            {
                if (!Contains(modelProperty))
                {
                    Add(modelProperty);
                }
            }
        }


        /// <summary>
        /// Defines a model property from the global property type value. The method search a property which contains this type. 
        /// If there is no property found then the first element of the list is returned.
        /// </summary>
        /// <param name="propertyType">The type of the property.</param>
        /// <returns>The individual property.</returns>
        public ModelProperty GetItem(PropertyType propertyType)
        {
            // Type is a bit set, so any shared bit matches. Find walks the dictionary, whose order
            // is not guaranteed, so with several matches the one returned is not fixed.
            ModelProperty result = Find(modelProperty => (modelProperty.Type & propertyType) != 0);
            if (result == null)
            {
                // No property has the requested type, so the first property is used instead.
                result = list[0];
            }

            return result;
        }

        /// <summary>
        /// Defines if the collection contains the public name of a single property.
        /// If the collection contains multiple properties with the same VpmsName but different public names, 
        /// it has to be called for every public name.
        /// </summary>
        /// <param name="publicName">The public name of the property.</param>
        /// <returns>True if the collection contains, false if not.</returns>
        public bool ContainsPublicName(string publicName)
        {
            string publicNameBase;
            string sliceSection;
            // Only the base part from SliceKey is compared, so names that differ only in the slice
            // section match the same property.
            ModelProperty.SliceKey(publicName, out publicNameBase, out sliceSection);
            return Exists(modelProperty => (modelProperty.Name == publicNameBase));
        }

        public bool ContainsVpmsName(string vpmsName)
        {
            string vpmsNameBase;
            string sliceSection;
            ModelProperty.SliceKey(vpmsName, out vpmsNameBase, out sliceSection);
            // Names added with Add(string) also count as present.
            return Exists(
                       modelProperty => (modelProperty.VpmsName == vpmsNameBase)) ||
                        otherVpmsProperties.Contains(vpmsNameBase);
        }

        /// <summary>
        /// Removes a ModelProperty from the bag
        /// </summary>
        /// <param name="modelProperty">The model property</param>
        private void RemoveFromBag(ModelProperty modelProperty)
        {
            int value;
            if (bag.TryGetValue(modelProperty, out value))
            {
                // A count reaching zero removes the key, so bag holds only properties still in
                // list.
                if (value <= 1)
                {
                    bag.Remove(modelProperty);
                }
                else
                {
                    bag[modelProperty] = value - 1;
                }
            }
        }

        /// <summary>
        /// Adds a ModelProperty to the bag
        /// </summary>
        /// <param name="modelProperty">The model property</param>
        private void AddToBag(ModelProperty modelProperty)
        {
            int value;
            // For example, adding the same property twice stores 2. One Remove then leaves 1, and
            // Contains is still true.
            bag[modelProperty] = bag.TryGetValue(modelProperty, out value) ? value + 1 : 1;
        }

        /// <summary>
        /// Adds a ModelPropetyList 
        /// </summary>
        /// <param name="modelProperties">The model parameters</param>
        public void AddRange(ModelPropertyList modelProperties)
        {
            foreach (ModelProperty modelProperty in modelProperties)
            {
                Add(modelProperty);
            }
        }

        /// <summary>
        /// Clears the ModelPropertyList
        /// </summary>
        public void Clear()
        {
            list.Clear();
            bag.Clear();
        }

        /// <summary>
        /// Determines whether the entity set matches the conditions defined by the specified predicate.
        /// </summary>
        /// <param name="match">The predicate delegate that defines the conditions to search for.</param>
        /// <returns>true if the entity set contains one or more entities that match the conditions defined by the specified predicate; otherwise false.</returns>
        public bool Exists(Predicate<ModelProperty> match)
        {
            foreach (var pair in bag)
            {
                if (match(pair.Key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the entity set for an entity that matches the conditions defined by the specified predicate, and returns the first matching entity.
        /// </summary>
        /// <param name="match">The predicate delegate that defines the conditions of the entity to search for.</param>
        /// <returns>The first entity that matches the conditions defined by the specified predicate, if found; otherwise, the default value for entity type.</returns>
        public ModelProperty Find(Predicate<ModelProperty> match)
        {
            foreach (var pair in bag)
            {
                if (match(pair.Key))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Performs the specified action on each element of the List.
        /// </summary>
        /// <param name="action">The System.Action delegate to perform on each element of the List.</param>
        public void ForEach(Action<ModelProperty> action)
        {
            list.ForEach(action);
        }

        /// <summary>
        /// Determines whether an element is in the ModelPropertyList.
        /// </summary>
        /// <param name="modelProperty">The model property to locate in the collection. The value can be null.</param>
        /// <returns>true if item is found in the collection; otherwise, false.</returns>
        public bool Contains(ModelProperty modelProperty)
        {
            return modelProperty != null && bag.ContainsKey(modelProperty);
        }

        /// <summary>
        /// Gets the number of modelparameters contained in the collection.
        /// </summary>
        public int Count
        {
            // Duplicates are counted, so this can exceed the number of distinct properties.
            get { return list.Count; }
        }

        /// <summary>
        /// Removes all elements that match the conditions defined by the specified predicate.
        /// </summary>
        /// <param name="predicate">The predicate delegate that defines the conditions to search for.</param>
        /// <returns>The number of elements removed from the collection.</returns>
        public int RemoveAll(Predicate<ModelProperty> predicate)
        {
            int result = 0;
            int index = 0;
            // The index moves on only when nothing was removed, because RemoveAt shifts later
            // items down.
            while (index < list.Count)
            {
                if (predicate(list[index]))
                {
                    RemoveFromBag(list[index]);
                    list.RemoveAt(index);
                    result++;
                }
                else
                {
                    index++;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the first occurrence of a specified model property from the ModelPropertyList.
        /// </summary>
        /// <param name="modelProperty">The model property to remove from the ModelPropertyList. The value can be null.</param>
        /// <returns>true if item was successfully removed from the ModelPropertyList; otherwise, false. This method also returns false if item is not found in the original ModelPropertyList.</returns>
        public bool Remove(ModelProperty modelProperty)
        {
            // Only one occurrence leaves list, which matches the single decrement of the bag
            // count. A null property is never in the bag.
            if (modelProperty != null)
                RemoveFromBag(modelProperty);
            return list.Remove(modelProperty);
        }

        /// <summary>
        /// Adds a model property to the ModelPropertyList.
        /// </summary>
        /// <param name="modelProperty">The object to add to the ModelPropertyList.</param>
        public void Add(ModelProperty modelProperty)
        {
            list.Add(modelProperty);
            AddToBag(modelProperty);
        }

        /// <summary>
        /// Provides a method to perform a type-specific iteration on the list.
        /// </summary>
        /// <returns>An enumerator for the ModelPropertyList.</returns>
        public IEnumerator<ModelProperty> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
