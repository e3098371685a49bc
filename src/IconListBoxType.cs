/*
 * Enumerates the icon list box item kinds, with None as the zero default.
 */
namespace Cyvino.Components {
	public enum IconListBoxType {
		None,
		Alias,
		Command,
		Directory,
		File,
		History,
		Macro,
		Sentence,
		SysCommand,
		SearchEngine,
		SearchEngineText,
	}
}
