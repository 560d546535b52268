/*
 * Callback type that receives a selection extent, passed by value.
 */
namespace Graphic
{
    public delegate void SelectionHandler(SelectionEvelope box);
}
