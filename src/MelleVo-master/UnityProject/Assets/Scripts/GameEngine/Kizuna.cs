/*
 * Holds bond data for one pet. Setup parses a JSON object keyed by partner pet ID into Pair
 * entries, each with a name, a requirement type, an effect and a list of levels. Each level holds
 * a threshold and its effect values. Pair.Get picks the highest level a given pet passes, GetDesc
 * formats the text for one level, and Add applies the chosen level's values to a battle pet.
 * Battle carries an effect and its values for one partner.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using LitJson;
using System.Linq;
using GameEngine_Pet;

[System.Serializable]
public class Kizuna
{
    // [Status]
    public string whoIam = string.Empty;
    public Dictionary<string, Pair> pairs = new Dictionary<string, Pair>();

    // [Method]
    public Kizuna()
    {

    }

    public void Setup(JsonData jsonData)
    {
        // Clearing first means a null input leaves no pairs rather than stale ones.
        pairs.Clear();

        if (jsonData == null)
            return;

        foreach (System.Collections.DictionaryEntry de in (System.Collections.Specialized.IOrderedDictionary)jsonData)
        {
            var data = de.Value as JsonData;
            var who = de.Key as string;
            
            Pair pair = new Pair();
            
            pair.name = (string)data["Name"];
            // Condition and Affect are numeric strings, and int.Parse throws on anything else. An
            // unrecognised condition ID gives a null requirement.
            pair.require = KizunaRequire.CreateFromID((KizunaRequire.ID)int.Parse((string)data["Condition"]));

            pair.affect = KizunaAffect.FromID(int.Parse((string)data["Affect"]));

            // Levels keep their JSON order, so a list index is the level number that GetDesc and
            // Get use.
            for (int i = 0; i < data["Bonus"].Count; i++)
            {
                var bonus = data["Bonus"][i];
                var info = new Pair.Value();
                info.require = int.Parse((string)bonus["Require"]);

                for (int j = 0; j < bonus["Value"].Count; j++)
                    info.value.Add(float.Parse((string)bonus["Value"][j]));

                pair.values.Add(info);
            }

            pairs[who] = pair;
        }
    }

    public class Pair
    {
        // [Status]
        public string name = string.Empty;
        public List<Value> values = new List<Value>();

        public KizunaRequire require = null;
        public KizunaAffect affect = null;

        // [Method]
        public Pair()
        {

        }

        public string GetDesc(int i)
        {
            // An index past the end, or a missing requirement or effect, gives an empty string.
            if (i >= values.Count || require == null || affect == null)
                return string.Empty;

            string desc = string.Empty;
            var req = require.GetDesc(values[i].require);
            var eff = affect.GetDesc(values[i].value);

            // A requirement with no description shows the effect text alone.
            if (string.IsNullOrEmpty(req))
                desc = eff;
            else
                desc = req + "：" + eff;

            return desc;
        }

        public Value Get(PetSerializedData_v2 pet)
        {
            if (require != null)
            {
                // The loop walks the thresholds from the last entry down and returns the matching
                // values entry. For example, with level thresholds 10, 20 and 30, a level-25 pet
                // gets the entry for 20.
                var list = values.ListChildren(v => v.require);

                for (int i = list.Count - 1; i >= 0; i--)
                    if (require.IsPass(pet, list[i]))
                        return values[i];
            }

            return null;
        }

        public Value Get(PetSerializedData_v2 pet, int level)
        {
            // Checks only the given level and ignores lower ones; the result is null if the level
            // is out of range or not passed.
            if (require != null && level < values.Count)
            {
                var v = values[level];
                if (require.IsPass(pet, v.require))
                    return v;
            }

            return null;
        }

        public void Add(Pet pet)
        {
            if (affect != null)
            {
                var value = Get(pet.PetData);

                if( value != null )
                    affect.AffectTo(pet, value.value);
            }
        }

        // [Class]
        public class Value
        {
            public int require;
            public List<float> value = new List<float>();
        }
    }
    
    public class Battle
    {
        public KizunaAffect affect;
        public string friend = string.Empty;
        public List<float> value = new List<float>();
    }
}
