/*
 * Edits a symbol's properties; setting Symbol also hands the same object to the inherited
 * InterMapObject.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Commands
{
    public class SetSymbolPropertiesCommand : SetInterMapObjectPropertiesCommand
    {
        Symbol symbol;
        public Symbol Symbol { get { return symbol; } set {
            symbol = value;
            InterMapObject = value;
        } }
    }
}
