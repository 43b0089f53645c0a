/*
 * Base for items that have a name and an integer id; Value and Unit return empty strings unless a
 * subclass overrides them. The parameterless constructor gives an empty name and an id of -1.
 */
namespace CaldaRel
{
    public abstract class FunctionItem
    {
        public string Name { get { return name; } }
        public int Id { get { return id; } }
        public virtual string Value { get { return string.Empty; } }
        public virtual string Unit { get { return string.Empty; } }

        protected string name;
        protected int id;

        public FunctionItem(string name, int id)
        {
            this.name = name;
            this.id = id;
        }

        public FunctionItem() : this(string.Empty, -1) { }
    }
}
