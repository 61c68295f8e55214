/*
 * Shared contract for components that can be switched on or off.
 */
namespace Akytos;

public interface IComponent
{
    bool Enabled { get; set; }
}
