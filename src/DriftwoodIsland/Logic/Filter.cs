/*
 * Builds a list of game objects from an XML selection script, where each element adds to or
 * removes from one shared static list in document order. Parse resets that list through Init,
 * reads every element and dispatches on its name to the Add and Remove helpers, then returns the
 * list it filled. The helpers draw candidates from Collection by id, by group, by lock state, or
 * from the people tied to an origin object. AddRandomSelection picks random members and skips any
 * object already present. Because the list is static, the public helpers need Init or Parse to
 * have run first.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    public static class Filter
    {
        /// <summary>
        /// Starts null and is replaced by a new list on each Init, so a list returned by an earlier
        /// Parse is not altered by a later Parse, though Clear empties the current one in place.
        /// </summary>
        private static List<Base> list = null;

        public static List<Base> Parse(string xml, Base origin)
        {
            return Parse(Collection.Factory.CreateXMLReader(xml), origin);
        }

        private static List<Base> Parse(XmlReader reader, Base origin)
        {
            Init();

            string id = string.Empty;
            int num = 0;

            while (reader.Read())
            {
                XmlNodeType type = reader.NodeType;

                if (type != XmlNodeType.Element)
                    continue;

                // Element names other than the six handled here are skipped, and because elements
                // act in order, a "not" only removes objects that elements before it added.
                switch (reader.Name)
                {
                    case "one":
                        id = reader.GetAttribute("id");
                        AddOne(id);
                        break;
                    case "all":
                        id = reader.GetAttribute("id");
                        // A missing or non-numeric num becomes Int32.MaxValue, which the helper
                        // caps to the candidate count; a group of 5 with num="2" yields 2 random
                        // members, and with no num all 5.
                        if (Int32.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddAll(id, num);
                        }
                        else
                        {
                            AddAll(id, Int32.MaxValue);
                        }
                        break;
                    case "group":
                        // Group selection draws people from the origin, so with no origin the
                        // element is ignored.
                        if (origin == null) break;
                        id = reader.GetAttribute("id");
                        
                        if (Int32.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddGroup(id, num, origin);
                        }
                        else
                        {
                            AddGroup(id, Int32.MaxValue, origin);
                        }
                        break;
                    case "unknown":
                        id = reader.GetAttribute("id");
                        // Unknown picks only locked entries of the group.
                        if (Int32.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddFiltered(id, num, true);
                        }
                        else
                        {
                            AddFiltered(id, Int32.MaxValue, true);
                        }
                        break;
                    case "known":
                        id = reader.GetAttribute("id");
                        // Known picks only unlocked entries of the group.
                        if (Int32.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddFiltered(id, num, false);
                        }
                        else
                        {
                            AddFiltered(id, Int32.MaxValue, false);
                        }
                        break;
                    case "not":
                        id = reader.GetAttribute("id");
                        RemoveOne(id);
                        break;
                }
            }

            reader.Close();

            return list;
        }

        /// <summary>
        /// Adds with no duplicate check, unlike the random helpers, so an id listed twice appears
        /// twice; an id that resolves to null adds nothing.
        /// </summary>
        public static void AddOne(string id)
        {
            Base pick = Collection.GetObject(id);

            if (pick != null)
            {
                list.Add(pick);
            }
        }

        public static void AddGroup(string id, int num, Base origin)
        {
            List<Base> candidates = new List<Base>();

            if (origin is Location)
            {
                Location l = origin as Location;

                // An unoccupied location contributes nothing.
                if (!l.IsOccupied())
                    return;

                for (int i = 0; i < l.Assignment.People.Count; ++i)
                    candidates.Add(l.Assignment.People[i]);
            }
            else if (origin is Story)
            {
                Story s = origin as Story;

                if (s.People != null)
                    for (int i = 0; i < s.People.Count; ++i)
                        candidates.Add(s.People[i]);
            }
            else if (origin is Person)
            {
                Person p = origin as Person;

                // A Person origin yields only that person, so any num of 1 or more selects it
                // unless it is already listed.
                candidates.Add(p);
            }
            else // don't support other type yet
            {
                return;
            }

            // If the group doesn't has enough people, select all of them
            // this utility make it easier when define the group, should avoid redundant code in
            // the json in normal usage
            num = Mathf.Min(candidates.Count, num);

            AddRandomSelection(candidates, num);
        }

        public static void AddAll(string id, int num)
        {
            List<Base> source = Collection.GetGroup(id);

            if (source == null || source.Count == 0)
                return;

            // Copied because AddRandomSelection removes entries from the list it is given; passing
            // the group directly would shrink the list GetGroup returned.
            List<Base> candidates = source.ToList();

            // Select the num number, could be all of the candidates
            num = Mathf.Min(num, candidates.Count);

            AddRandomSelection(candidates, num);
        }

        private static void AddFiltered(string id, int num, bool locked)
        {
            List<Base> source = Collection.GetGroup(id);

            if (source == null || source.Count == 0)
                return;

            // Where builds a new list, which gives AddRandomSelection its own copy; locked true
            // keeps only locked entries, false only unlocked ones.
            List<Base> candidates = source.Where(b => b.IsLocked() == locked).ToList();

            AddRandomSelection(candidates, Mathf.Min(num, candidates.Count));
        }

        public static void RemoveOne(string id)
        {
            Base one = Collection.GetObject(id);

            // Only the first occurrence is removed, so an object added twice by "one" stays once.
            if (list.Contains(one))
            {
                list.Remove(one);
            }
        }

        // Moves num randomly chosen Bases from randomList into the list; randomList is changed by the call,
        // so pass a copy
        public static void AddRandomSelection(List<Base> randomList, int num)
        {
            // Each pass draws a random index and always removes that entry, so the loop ends after
            // at most the original count. Entries already in the list are dropped without counting
            // toward num, so fewer than num may be added. Example: with candidates A, B, C, num 2
            // and A already listed, drawing A skips it, and the next draws add B and C.
            while (num > 0 && randomList.Count > 0)
            {
                int choose = UnityEngine.Random.Range(0, randomList.Count);

                if (!list.Contains(randomList[choose]))
                {
                    list.Add(randomList[choose]);
                    num--;
                }
                randomList.RemoveAt(choose);
            }
        }

        public static void Init()
        {
            list = new List<Base>();
        }

        public static void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Returns a copy, so callers can change it without touching the shared list.
        /// </summary>
        public static List<Base> ToList()
        {
            return list.ToList();
        }
    }
}
