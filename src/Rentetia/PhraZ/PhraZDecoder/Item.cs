/*
 * Heap entry parsed from "id+translation" text and scored by its id.
 */
using System;


namespace Rentetia.PhraZ.PhraZDecoder
{
    public class Item : IHeapItem
    {
        static Random rand = new Random();
        private int id;
        public float Score { get; set; }
        public string Translation { get; set; }

        public Item() { }

        public Item(string s)
        {
            string[] seg = s.Split('+');
            id = int.Parse(seg[0]);
            Score = id;
            // Without exactly one '+', the translation is a random letter from 'a' to 'y', because
            // Next's upper bound is exclusive.
            if (seg.Length == 2) Translation = seg[1];
            else Translation = ((char)rand.Next(97, 122)).ToString();
        }

        public override string ToString()
        {
            return id.ToString() + "+" + Translation + " ";
        }
    }
}
