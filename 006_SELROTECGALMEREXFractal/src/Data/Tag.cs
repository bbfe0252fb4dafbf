/*
 * Holds a tag with a required name and an optional category, each at most 31 characters, both
 * checked in protected setters.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Data
{
	[DebuggerDisplay("{Name}", Name = "Tag [{ID}]")]
	public class Tag
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _name;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _category;

		protected Tag()
		{
		}

		public Tag(string name, string category = null)
		{
			Name = name;
			Category = category;
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public int ID { get; protected set; }

		public string Name
		{
			get { return _name; }
			protected set
			{
				if (value == null)
					throw new ArgumentNullException("Name");
				if (value.Length > 31)
					throw new ArgumentException("Name.Length must not exceed: " + 31);

				_name = value;
			}
		}

		public string Category
		{
			get { return _category; }
			protected set
			{
				// Null clears the category instead of throwing, unlike Name.
				if (value == null)
				{
					_category = null;
					return;
				}
				if (value.Length > 31)
					throw new ArgumentException("Category.Length must not exceed: " + 31);

				_category = value;
			}
		}

		public override string ToString()
		{
			// Yields Category:Name, such as Finish:Gloss, or just the name when no category is
			// set.
			return Category != null ? string.Format("{0}:{1}", Category, Name) : Name;
		}
	}
}
