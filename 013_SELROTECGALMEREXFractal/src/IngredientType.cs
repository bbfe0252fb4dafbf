/*
 * Bit flags classifying ingredients; group members are masks covering their members' bits, so a
 * type belongs to a group when ANDing it with the mask gives nonzero.
 */
using System;
using System.ComponentModel;

namespace SELROTEC.GALMEREX.Fractal {
  [ Flags ]
  [ TypeConverter(typeof(SELROTEC.GALMEREX.Fractal.TypeConverters.IngredientTypeConverter)) ]
  public enum IngredientType {
    /// <summary>
    /// Component is 0x7FFFFFFF, covering every bit of all groups, including Colorant (0xFFF), which
    /// spans both Solids and Flakes.
    /// </summary>
    Component     = 0x7FFFFFFF,

    None          = 0x00000000,
    Colorant      = 0x00000FFF,
    Additive      = 0x00FFF000,
    Constructive  = 0x7F000000,
    
    Solids        = 0x0000000F,
    Flakes        = 0x00000FF0,

    // solids
    Binder        = 0x00000001,
    Solid         = 0x00000002,
    Ink           = 0x00000004,

    // colorants
    Disorienter   = 0x00000010,
    Metallic      = 0x00000020,
    Xirallic      = 0x00000040,
    Leafing       = 0x00000080,
    /// <summary>
    /// Pearlescent is a mask over bits 0x100 to 0x800, so Rutile (0x100) and Anatase (0x200) both
    /// test as pearlescent.
    /// </summary>
    Pearlescent   = 0x00000F00,
    Rutile        = 0x00000100,
    Anatase       = 0x00000200,

    // additives
    Hardener      = 0x00001000,
    Activator     = 0x00002000,
    Solvent       = 0x00010000,
    MattingAgent  = 0x00100000,

    // constructors
    Filler        = 0x01000000,
    Putty         = 0x02000000,
  }
}
