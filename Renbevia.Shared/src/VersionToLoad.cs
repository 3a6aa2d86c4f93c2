namespace Renbevia.Shared;

/// <summary>
/// The values are Current, Latest and All; Current is the default value of the enum.
/// </summary>
public enum VersionToLoad {
	/// <summary>
	/// Only load the current version of the entity.
	/// </summary>
	Current,

	/// <summary>
	/// Load the current version of the entity and if it's LE then load the latest version dataset.
	/// </summary>
	Latest,

	/// <summary>
	/// Load all versions of the entity
	/// </summary>
	All
}
