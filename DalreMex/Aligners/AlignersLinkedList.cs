/*
 * Keys are computed from each aligner's position rather than stored. Every key lookup therefore
 * walks the list from the first node. Inserting or removing an aligner shifts the keys of all the
 * aligners after it.
 */
using System.Collections.Generic;
using System.Linq;
using DalreMex.Modeling;

namespace DalreMex.Aligners
{
    /// <summary>
    /// The ordered aligners (stages) of one tooth. An aligner's key is its position × 100,
    /// the section the slider shows for it.
    /// </summary>
    public class AlignersLinkedList : LinkedList<Aligner>
    {
        public AlignersLinkedList(ToothGalronexVisual3D myTooth)
        {
            MyTooth = myTooth;
        }

        public ToothGalronexVisual3D MyTooth { get; }

        public IEnumerable<int> Keys => Enumerable.Range(0, Count).Select(p => p * 100).ToList();

        public bool ContainsKey(int key)
        {
            // With three aligners, 200 is a valid key, while 250 and 300 are not.
            return key >= 0 && key % 100 == 0 && key / 100 < Count;
        }

        public int IndexOf(Aligner aligner)
        {
            var index = 0;
            for (var node = First; node != null; node = node.Next, index++)
            {
                if (ReferenceEquals(node.Value, aligner))
                    return index;
            }
            return -1;
        }

        public Aligner this[int key]
        {
            get
            {
                if (!ContainsKey(key))
                    throw new KeyNotFoundException($"There is no aligner at section {key}.");
                return this.ElementAt(key / 100);
            }
        }

        /// <summary>
        /// Find uses Aligner's default equality and returns null when the aligner is absent,
        /// whereas IndexOf compares references and returns -1.
        /// </summary>
        public LinkedListNode<Aligner> this[Aligner aligner] => Find(aligner);
    }
}
