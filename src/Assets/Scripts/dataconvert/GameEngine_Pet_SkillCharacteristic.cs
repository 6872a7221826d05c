/*
 * Parameter types for skill definitions, each pairing an id with text that it exposes through
 * Description. Several also print themselves as id, a dot and the description. Constructors that
 * take an optional description look the text up in a PetSkillMapping table by id when given null.
 * The value variant wraps a float in SecretFloat and describes itself with that value's text.
 */
namespace GameEngine_Pet.Skill
{
    // 技能特性加成
    public class SkillAffectCharacteristic_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        /// <summary>
        /// Any non-null description, even an empty one, is kept. Only null triggers the lookup in
        /// SkillAffectCharacteristicMapping.
        /// </summary>
        public SkillAffectCharacteristic_v2(int id, string description = null)
        {
            this.id = id;
            if (null != description)
            {
                this.description = description;
            }
            else
            {
                this.description = PetSkillMapping.SkillAffectCharacteristicMapping[id];
            }
        }

        /// <summary>
        /// The setter changes only the id; the description chosen at construction stays as it was.
        /// </summary>
        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public override string Description
        {
            get { return this.description; }
        }

        public override string ToString()
        {
            // Starting from string.Empty makes the expression string concatenation, so id 3 with
            // description X gives "3. X".
            return string.Empty + this.ID + ". " + this.Description;
        }
    }

    // 影響陣營
    public class SkillAffectFaction_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        public SkillAffectFaction_v2(int aId)
        {
            this.id = aId;
        }

        public int ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }
    }

    // 影响玩家操作
    public class SkillAffectPlayerAction_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        /// <summary>
        /// As with the characteristic type, null triggers the lookup in
        /// SkillAffectPlayerActionMapping.
        /// </summary>
        public SkillAffectPlayerAction_v2(int id, string description = null)
        {
            this.id = id;
            if (null != description)
            {
                this.description = description;
            }
            else
            {
                this.description = PetSkillMapping.SkillAffectPlayerActionMapping[id];
            }
        }

        public int ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }

        public override string ToString()
        {
            return string.Empty + this.ID + ". " + this.Description;
        }
    }

    // 影响能力值
    public class SkillAffectProperty_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        public SkillAffectProperty_v2(int id, string description = null)
        {
            this.id = id;
        }

        public int ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }

        public override string ToString()
        {
            return string.Empty + this.ID + ". " + this.Description;
        }
    }

    // 影響劣化
    public class SkillAffectPurify_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        public SkillAffectPurify_v2(int aId)
        {
            this.id = aId;
        }

        public int ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }
    }

    // 影響符文類型
    public class SkillAffectRune_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        public SkillAffectRune_v2(int id, string description = null)
        {
            this.id = id;
        }

        public int ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }

        public override string ToString()
        {
            return string.Empty + this.ID + ". " + this.Description;
        }
    }

    // 影响种族/族群/种类
    public class SkillAffectType_v2 : SkillTypeParameter_v2
    {
        private string description;
        private string id;

        /// <summary>
        /// The id is stored as a string and passed through int.Parse only for the lookup. A null
        /// description with a non-numeric id therefore throws a FormatException.
        /// </summary>
        public SkillAffectType_v2(string id, string description = null)
        {
            this.id = id;
            if (null != description)
            {
                this.description = description;
            }
            else
            {
                this.description = PetSkillMapping.SkillAffectTypeMapping[int.Parse(id)];
            }
        }

        public string ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }

        public override string ToString()
        {
            return string.Empty + this.ID + ". " + this.Description;
        }
    }

    // 影响单位
    public class SkillAffectUnit_v2 : SkillTypeParameter_v2
    {
        private string description;
        private int id;

        public SkillAffectUnit_v2(int aId)
        {
            this.id = aId;
        }

        public int ID
        {
            get { return this.id; }
        }

        public override string Description
        {
            get { return this.description; }
        }
    }

    // 技能因素值
    public class SkillAffectValue_v2 : SkillTypeParameter_v2
    {
        /// <summary>
        /// The cast wraps the float in SecretFloat, and Description returns that wrapped value's
        /// ToString.
        /// </summary>
        public SkillAffectValue_v2(float value)
        {
            this.Value = (SecretFloat) value;
        }

        /// <summary>
        /// The protected setter limits later changes to this class and its subclasses.
        /// </summary>
        public SecretFloat Value { get; protected set; }

        public override string Description
        {
            get { return (this.Value).ToString(); }
        }
    }
}
