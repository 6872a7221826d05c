/*
 * Holds the id and display name of a pet clan. Get caches one instance per id in a shared mapping
 * and names it from the localization key "PetClan" plus the id, so later calls return the same
 * object.
 */
using System;


namespace GameEngine_Pet
{
    public class PetClan
    {
        private int id;
        private string clan;

        public PetClan(int id, string clan)
        {
            this.id = id;
            this.clan = clan;
        }

        public int ID
        {
            get { return id; }
        }

        public string Clan
        {
            get { return clan; }
        }

        public override string ToString()
        {
            return clan;
        }

        internal static PetClan Get(int id)
        {
            var mapping = ServerSetingDefaultValue.PetClanMapping;
            if (!mapping.ContainsKey(id))
            {
                var key = "PetClan" + id;
                var name = Localization.Get(key);
                // A result equal to the key means there is no translation, so the fixed default
                // name is used instead.
                if (name.Equals(key))
                    name = "星靈";
                mapping[id] = new PetClan(id, name);
            }
            return mapping[id];
        }
    }
}
