/*
 * Event arguments holding a Cancel flag and an Ingredient string, which the constructor starts as
 * false and null.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
  public class QueryIngredientEventArgs : EventArgs
  {
    public bool Cancel { get; set; }
    public string Ingredient { get; set; }

    public QueryIngredientEventArgs()
    {
      Cancel = false;
      Ingredient = null;
    }
  }
}
