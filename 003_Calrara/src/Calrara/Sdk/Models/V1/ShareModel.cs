/*
 * Links a story to a contact with ITemporal timestamps; the ids are virtual so subclasses may
 * override them, and ShareModel adds the contact object.
 */
using System;

namespace Calrara.Sdk.Models.V1
{
	public class ShareBase : ITemporal
	{
        public virtual Guid id { get; set; }

        public virtual Guid story_id { get; set; }

        public virtual Guid contact_id { get; set; }

        public DateTime created { get; set; }
        public DateTime updated { get; set; }
        public DateTime? deleted { get; set; }
    }

    public class ShareModel : ShareBase
    {
        public ContactModel contact { get; set; }
    }
}
