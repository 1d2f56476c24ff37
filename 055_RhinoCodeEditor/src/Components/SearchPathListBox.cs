/*
 * Builds a headered list panel that shows the search paths of a language-options model and offers
 * commands on them. Every data-context binding resolves against a TModel, so the panel only works
 * once its data context is set to such a model. The header holds a tip dot on the left and six
 * command buttons on the right, each bound to one model command and to this panel's Theme. The
 * list box takes its items, selection and enabled state from the model's SearchPathsAspect.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;
using System.Collections.Generic;

namespace RhinoCodeEditor.Components
{
	public class SearchPathListBox<TModel> : EditorHeaderedPanel<TModel>
		where TModel : class, IEditorLanguageOptions
	{
		#region Fields

		protected readonly PureListBox m_itemsBox;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes new instance of <see cref="SearchPathListBox{TModel}"/> class.
		/// </summary>
		public SearchPathListBox()
		{
			m_itemsBox = new PureListBox();

			// The header gets top, left and right borders but no bottom one.
			m_header.Height = Ruler.HeaderHeight;
			m_header.BorderTop = 1;
			m_header.BorderLeft = 1;
			m_header.BorderRight = 1;

			#region Header buttons

			var tip = new TipDot();
			tip.CardBinding.Bind<SearchPathListBox<TModel>>(this, c => c.Card);
			tip.TipBinding.BindDataContext((TModel m) => m.SearchPathsAspect.Tip);
			tip.VisibleBinding.Bind<SearchPathListBox<TModel>>(this, c => c.ShowTipDots);
			tip.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, c => c.Theme);

			m_header.LeftTray.AddToTray(tip, false);

			var addBtn = new PushButton(true);
			addBtn.CommandBinding.BindDataContext((TModel m) => m.AddSearchPathCommand);
			addBtn.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, t => t.Theme);

			m_header.RightTray.AddToTray(addBtn, false);

			var removeBtn = new PushButton(true);
			removeBtn.CommandBinding.BindDataContext((TModel m) => m.RemoveSearchPathCommand);
			removeBtn.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, t => t.Theme);

			m_header.RightTray.AddToTray(removeBtn, false);

			var moveUpBtn = new PushButton(true);
			moveUpBtn.CommandBinding.BindDataContext((TModel m) => m.MoveSearchPathUpCommand);
			moveUpBtn.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, t => t.Theme);

			m_header.RightTray.AddToTray(moveUpBtn, false);

			var moveDownBtn = new PushButton(true);
			moveDownBtn.CommandBinding.BindDataContext((TModel m) => m.MoveSearchPathDownCommand);
			moveDownBtn.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, t => t.Theme);

			m_header.RightTray.AddToTray(moveDownBtn, false);

			var revealButton = new PushButton(true);
			revealButton.CommandBinding.BindDataContext((TModel m) => m.RevealSearchPathCommand);
			revealButton.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, t => t.Theme);

			m_header.RightTray.AddToTray(revealButton, false);

			var copyButton = new PushButton(true);
			copyButton.CommandBinding.BindDataContext((TModel m) => m.CopySearchPathCommand);
			copyButton.ThemeBinding.Bind<SearchPathListBox<TModel>>(this, t => t.Theme);

			m_header.RightTray.AddToTray(copyButton, false);

			#endregion

			// The list box and the whole panel are both enabled or disabled by the same aspect
			// flag.
			m_itemsBox.BindDataContext(c => c.Enabled, (TModel m) => m.SearchPathsAspect.Enabled);
			// The binding is one-way, so the model's CurrentIndex drives the selection, but
			// picking a row does not write back through this binding.
			m_itemsBox.SelectedIndexBinding.BindDataContext((TModel m) => m.SearchPathsAspect.CurrentIndex, DualBindingMode.OneWay);
			// The aspect itself is exposed as the item list, cast to objects; converting back
			// always yields null.
			m_itemsBox.DataStoreBinding.Convert<IModuleSearchPathsAspect>(e => null,
				e => (IEnumerable<object>)e?.CastEnumerableOfObject()).BindDataContext((TModel m) => m.SearchPathsAspect);
			// Each item is treated as a Uri and shown as a normalized path, or as empty text when
			// null.
			m_itemsBox.ItemTextBinding = Binding.Delegate<System.Uri, String>(u => u?.ToNormPath() ?? string.Empty);

			TitleBinding.BindDataContext((TModel m) => m.SearchPathsLabelText);
			EnabledBinding.BindDataContext((TModel m) => m.SearchPathsAspect.Enabled);

			m_container.Content = m_itemsBox;

			Height = 150;
		}

		#endregion

		#region Methods

		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();

			// The header label colour is re-read from the theme after the base update.
			m_headerLabel.TextColor = Theme.TextActiveColor;
		}

		#endregion
	}
}
