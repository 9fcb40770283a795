/*
 * Holds the effect definitions and links each Parameter, Generator and Intention back to the
 * Effect that owns it. The list setters set that link on every item they receive. AfterJsonLoad
 * sets it again over the current lists, so it should run after deserializing or after items are
 * added through the getters, which bypass the setters. Sub-parameters inside a Group are linked
 * too, one level deep.
 */
using System.Collections.Generic;

namespace telneno.InputDeviceDB
{
    public class Effects
    {
        /// <summary>
        /// Root wrapper whose single list is the whole set of loaded effects.
        /// </summary>
        public List<Effect> effects { get; set; } = new List<Effect>();
    }


    public class Effect
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DefaultGenerator { get; set; }

        private List<Parameter> m_cParameters = new List<Parameter>();
        public List<Parameter> Parameters
        {
            get { return m_cParameters; }
            set
            {
                // Items of the incoming list are linked before it replaces the old one; items of
                // the old list keep their link to this Effect.
                foreach (Parameter oParameter in value)
                {
                    oParameter.Effect = this;

                    // Only the direct children of a Group are linked; a Group nested inside a
                    // Group is not walked.
                    if (oParameter.Group != null)
                    {
                        foreach (Parameter oSubParameter in oParameter.Group.Parameters)
                        {
                            oSubParameter.Effect = this;
                        }
                    }
                }

                m_cParameters = value;
            }
        }

        private List<Generator> m_cGenerators = new List<Generator>();
        public List<Generator> Generators
        {
            get { return m_cGenerators; }
            set
            {
                foreach (Generator oGenerator in value)
                {
                    oGenerator.Effect = this;
                }

                m_cGenerators = value;
            }
        }

        private List<Intention> m_cIntentions = new List<Intention>();
        public List<Intention> Intentions
        {
            get { return m_cIntentions; }
            set
            {
                foreach (Intention oIntention in value)
                {
                    oIntention.Effect = this;
                }

                m_cIntentions = value;
            }
        }

        public void AfterJsonLoad()
        {
            foreach (Parameter oParameter in this.Parameters)
            {
                oParameter.Effect = this;

                if (oParameter.Group != null)
                {
                    foreach (Parameter oSubParameter in oParameter.Group.Parameters)
                    {
                        oSubParameter.Effect = this;
                    }
                }
            }

            foreach (Generator oGenerator in Generators)
            {
                oGenerator.Effect = this;
            }

            foreach (Intention oIntention in Intentions)
            {
                oIntention.Effect = this;
            }
        }
    }
}
