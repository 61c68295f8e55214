/*
 * Holds the current scene and creates new scenes by name.
 */
namespace Akytos;

public interface ISceneManager
{
    Scene CurrentScene { get; }
    Scene CreateScene(string name);
}
