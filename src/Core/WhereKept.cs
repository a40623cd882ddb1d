/*
 * Lists the home storages that hold a given item, one row per storage with its count, largest
 * count first and then by name. Storages that share a name get a number appended so their rows
 * stay apart. ToJson turns the rows into nested arrays.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace InfoPack.Core;

public readonly record struct KeptIn(string Storage, int Count);

    public static class WhereKept
    {
        public static IReadOnlyList<KeptIn> Rows(IHomeItems home, System.Func<long, string> nameOf, int configId)
        {
            List<KeptIn> rows = new List<KeptIn>();
            HashSet<long> seen = new HashSet<long>();
            Dictionary<string, int> timesNamed = new Dictionary<string, int>(System.StringComparer.Ordinal);
            List<HeldStack> scratch = new List<HeldStack>();

            foreach (long storageId in home.HomeStorageIds())
            {
                // A storage id that HomeStorageIds repeats is counted only once.
                if (!seen.Add(storageId)) continue;

                // Numbering happens before the count check, so a storage holding none still uses
                // up its number. If the first "Chest" is empty, only "Chest 2" appears.
                string storage = Numbered(nameOf(storageId), timesNamed);
                int count = CountIn(home, storageId, configId, scratch);
                if (count > 0) rows.Add(new KeptIn(storage, count));
            }

            return rows.OrderByDescending(row => row.Count).ThenBy(row => row.Storage, System.StringComparer.Ordinal).ToList();
        }

        public static string ToJson(IReadOnlyList<KeptIn> rows)
        {
            return "[" + string.Join(",", rows.Select(row =>
                "[" + JsText.Literal(row.Storage) + "," + row.Count.ToString(CultureInfo.InvariantCulture) + "]")) + "]";
        }

        private static int CountIn(IHomeItems home, long storageId, int configId, List<HeldStack> stacks)
        {
            int count = 0;
            // The scratch list is shared across storages, so it is cleared before each fill.
            // Stacks owned by another storage, of another config id, or with a count of zero or
            // less are ignored.
            stacks.Clear();
            home.StacksIn(storageId, stacks);
            foreach (HeldStack stack in stacks)
            {
                if (stack.OwnerId != storageId || stack.ConfigId != configId || stack.Count <= 0) continue;
                count += stack.Count;
            }
            return count;
        }

        private static string Numbered(string name, Dictionary<string, int> timesNamed)
        {
            int number = timesNamed.GetValueOrDefault(name) + 1;
            timesNamed[name] = number;
            return number == 1 ? name : name + " " + number.ToString(CultureInfo.InvariantCulture);
        }
    }
