/*
 * Pairs a Label with an integer index, both fixed at construction.
 */
using System.Windows.Controls;

namespace CallAdmin.MVVM.ViewModel.Game;

internal class WrappedLabel
{
	public int index { get; }

	public Label label { get; }

	public WrappedLabel(int _index, Label _label)
	{
		index = _index;
		label = _label;
	}
}
