using System;

namespace GNSS
{
    /// <summary>
    /// Embed a unit symbol (like cm) into the code. This enables 
    /// using the value
    /// of a double with this unit symbol in visual studio designer. 
    /// </summary>
    public class UnitSymbol : System.Attribute
    {
        private string symbol;
        public UnitSymbol(string symbol)
        {
            this.symbol = symbol;
        }

        public string Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                symbol = value;
            }
        }

    }

}
