/*
 * Argument checks run before worklist operations. Each method throws ArgumentException, or
 * ArgumentNullException for a null array, naming the offending parameter. The first failing check
 * is the only one reported. Length limits come from InternalConstants.
 */
using System;
using System.Linq;

namespace AN.Drivers.Variable.Internal.Validators;

internal static class WorklistInputValidator
{
	/// <summary>
	/// The name is required and must not be blank. The labels are optional, since a null label has
	/// no length to compare and passes.
	/// </summary>
	public static void ValidateAndThrowCreateWorklistItem(string name, string label1, string label2)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentException("Name must have a valid value", "name");
		}
		if (name.Length > InternalConstants.WORKLIST_ITEM_NAME_CHAR_LENGHT)
		{
			throw new ArgumentException($"Worklist name cannot be more than {InternalConstants.WORKLIST_ITEM_NAME_CHAR_LENGHT} characters.", "name");
		}
		// label1?.Length is null when label1 is null, and null > limit is false, so a null label
		// passes.
		if (label1?.Length > InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT)
		{
			throw new ArgumentException($"Label cannot be more than {InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT} characters.", "label1");
		}
		if (label2?.Length > InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT)
		{
			throw new ArgumentException($"Label cannot be more than {InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT} characters.", "label2");
		}
	}

	/// <summary>
	/// Every argument may be null. A non-null name must still contain a non-whitespace character,
	/// so "" and "  " are rejected.
	/// </summary>
	public static void ValidateAndThrowUpdateWorklistItem(string newName, string newLabel1, string newLabel2)
	{
		if (newName != null && string.IsNullOrWhiteSpace(newName))
		{
			throw new ArgumentException("Worklist name must have a valid value", "newName");
		}
		if (newName?.Length > InternalConstants.WORKLIST_ITEM_NAME_CHAR_LENGHT)
		{
			throw new ArgumentException($"Worklist name cannot be more than {InternalConstants.WORKLIST_ITEM_NAME_CHAR_LENGHT} characters.", "newName");
		}
		if (newLabel1?.Length > InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT)
		{
			throw new ArgumentException($"Label cannot be more than {InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT} characters.", "newLabel1");
		}
		if (newLabel2?.Length > InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT)
		{
			throw new ArgumentException($"Label cannot be more than {InternalConstants.WORKLIST_ITEM_LABEL_CHAR_LENGHT} characters.", "newLabel2");
		}
	}

	/// <summary>
	/// The checks run in this order: null array, empty array, too many items, a blank or null item,
	/// and then an item name that is too long.
	/// </summary>
	public static void ValidateAndThrowSetWorklist(string[] worklistItems)
	{
		if (worklistItems == null)
		{
			throw new ArgumentNullException("worklistItems");
		}
		if (worklistItems.Length == 0)
		{
			throw new ArgumentException("Worklist must have at least one item", "worklistItems");
		}
		if (worklistItems.Length > InternalConstants.WORKLIST_MAX_ITEMS)
		{
			throw new ArgumentException($"Maximum of {InternalConstants.WORKLIST_MAX_ITEMS} items", "worklistItems");
		}
		// Null entries are rejected here, before the Length check below, which would otherwise
		// throw NullReferenceException on them.
		if (worklistItems.Any(string.IsNullOrWhiteSpace))
		{
			throw new ArgumentException("All worklist items must have a valid name", "worklistItems");
		}
		if (worklistItems.Any((string x) => x.Length > InternalConstants.WORKLIST_ITEM_NAME_CHAR_LENGHT))
		{
			throw new ArgumentException($"Worklist name cannot be more than {InternalConstants.WORKLIST_ITEM_NAME_CHAR_LENGHT} characters.", "worklistItems");
		}
	}
}
