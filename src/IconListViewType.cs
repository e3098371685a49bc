/*
 * Enumerates the icon list view item kinds, with None as the zero default.
 */
namespace Cyvino.Components {
	public enum IconListViewType {
		None,
		Alias,
		Command,
		Directory,
		File,
		Macro,
		Sentence,
		SysCommand
	}
}
