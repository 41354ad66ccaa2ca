using System;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// A registered form: its id and the name the user gave it.
    /// </summary>
    public class FormDesignInfo
    {
        public FormDesignInfo(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }
        public string Name { get; internal set; }
    }
}
