/*
 * Creates a titled window with the given width and height.
 */
namespace Akytos;

internal interface IWindowFactory
{
    IWindow CreateWindow(string title, uint width, uint height);
}
