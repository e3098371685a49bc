/*
 * Two view modes: IconText, the zero default, and Text.
 */
namespace Cyvino.Components {
	public enum ViewMode {
		IconText,
		Text,
	}
}
