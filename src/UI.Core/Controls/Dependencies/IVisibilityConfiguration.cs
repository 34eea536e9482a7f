/*
 * Marker interface with no members, so implementing it adds no obligations.
 */
namespace UI.Core.Controls.Dependencies
{
    public interface IVisibilityConfiguration
    {
    }
}
