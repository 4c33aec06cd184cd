/*
 * Builds a color picker panel: a grid of swatch buttons, one cell per property of WPF's Colors
 * class, plus A, R, G and B sliders and text boxes that all edit one stored color. Clicking a
 * swatch, moving a slider or typing a valid byte changes that stored color.
 * OnShowSelectColorButton then copies it back to the preview button, the text boxes and the
 * sliders. ShowDialog hosts the control in a modal OK/Cancel dialog, and GetCurrentColor reads the
 * chosen color afterwards.
 */
using sriModernUI;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace weldeTia
{
	public partial class ColorPicker : UserControl
	{
		/// <summary>
		/// The working color: every handler writes to it, and the preview button shows it.
		/// </summary>
		private Color mColor;
		public ColorPicker(Color colorDefault)
		{
			InitializeComponent();
			mColor = colorDefault;
			PropertyInfo[] colors = typeof(Colors).GetProperties();
			int nColors = colors.Length;
			// Keeps the grid roughly square. With 141 properties there are 11 columns, and 141 /
			// 11 gives 12 rows with remainder 9, so one extra row makes 13.
			int nColumns = (int)Math.Sqrt(nColors);
			int nRows = nColors / nColumns;
			if (nColors % nColumns != 0)
			{
				nRows++;
			}
			for (int i = 0; i < nRows; i++)
			{
				mColorsHolderGrid.RowDefinitions.Add(new RowDefinition()
				{
				});
			}
			for (int i = 0; i < nColumns; i++)
			{
				mColorsHolderGrid.ColumnDefinitions.Add(new ColumnDefinition()
				{
				});
			}
			// k indexes colors across the row-major walk. The break stops once every color has a
			// cell, which leaves the rest of the last row empty.
			int k = 0;
			for (int i = 0; i < nRows; i++)
			{
				for (int j = 0; j < nColumns; j++)
				{
					if(k >= nColors)
					{
						break;
					}
					Button button = new Button
					{
						Width = 60,
						Height = 35
					};
					mColorsHolderGrid.Children.Add(button);
					Grid.SetRow(button, i);
					Grid.SetColumn(button, j);
					PropertyInfo? colorInfo = colors[k];
					if (colorInfo == null)
					{
						continue;
					}
					MethodInfo? getMethodOfColorInfo = colorInfo.GetGetMethod();
					if (getMethodOfColorInfo == null)
					{
						continue;
					}
					// Colors exposes static properties, so the target passed to Invoke is ignored
					// and the getter returns a boxed Color.
					object? value = getMethodOfColorInfo.Invoke(this, null);
					if (value == null)
					{
						continue;
					}
					Color color = (Color)value;
					button.Background = new SolidColorBrush(color);
					button.BorderThickness = new Thickness(5, 5, 5, 5);
					button.Click += new RoutedEventHandler(Button_Click);
					// Gives focus to the swatch whose color equals the starting color, if any.
					if (this.mColor == color)
					{
						button.Focus();
					}
					k++;
				}
			}
			// Shows the starting color in the preview, text boxes and sliders.
			this.OnShowSelectColorButton();
		}

		/// <summary>
		/// Copies each channel of mColor to the preview button, its text box and its slider, and
		/// returns true in all cases.
		/// </summary>
		private bool OnShowSelectColorButton(bool onlyChangeButton = false)
		{
			this.mSelectColorButton.Background = new SolidColorBrush(this.mColor);
			this.mSelectColorButton.BorderThickness = new Thickness(5, 5, 5, 5);
			this.mTextBoxA.Text = this.mColor.A.ToString();
			this.mTextBoxR.Text = this.mColor.R.ToString();
			this.mTextBoxG.Text = this.mColor.G.ToString();
			this.mTextBoxB.Text = this.mColor.B.ToString();
			this.mSliderA.Value = this.mColor.A;
			this.mSliderR.Value = this.mColor.R;
			this.mSliderG.Value = this.mColor.G;
			this.mSliderB.Value = this.mColor.B;
			return true;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (sender == null)
			{
				return;
			}
			Button? button = (Button)sender;
			if (button == null)
			{
				return;
			}
			// The swatch's background brush carries its color, which becomes the new working color
			// before the rest of the panel is refreshed.
			SolidColorBrush? bgBrush = (SolidColorBrush)button.Background;
			if (bgBrush == null)
			{
				return;
			}
			Color color = bgBrush.Color;
			this.mColor = color;
			this.OnShowSelectColorButton();
		}

		/// <summary>
		/// Returns the dialog's result only; callers read the chosen color separately through
		/// GetCurrentColor.
		/// </summary>
		public bool ShowDialog(string title)
		{
			ModernUIContentDialog dlg = new ModernUIContentDialog();
			return dlg.ShowDialog(this, title, MessageBoxButton.OKCancel, MessageBoxImage.Information, 800, 800);
		}

		public Color GetCurrentColor()
		{
			return this.mColor;
		}

		private void SliderA_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider value is a double, and the byte cast drops the fraction, so 127.8 becomes
			// 127.
			this.mColor.A = (byte)this.mSliderA.Value;
			this.mTextBoxA.Text = this.mColor.A.ToString();
			OnShowSelectColorButton(true);
		}

		private void SliderR_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mColor.R = (byte)this.mSliderR.Value;
			this.mTextBoxR.Text = this.mColor.R.ToString();
			OnShowSelectColorButton(true);
		}

		private void SliderG_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mColor.G = (byte)this.mSliderG.Value;
			this.mTextBoxG.Text = this.mColor.G.ToString();
			OnShowSelectColorButton(true);
		}

		private void SliderB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mColor.B = (byte)this.mSliderB.Value;
			this.mTextBoxB.Text = this.mColor.B.ToString();
			OnShowSelectColorButton(true);
		}

		private void TextBoxA_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			Byte alpha;
			// TryParse accepts only whole numbers from 0 to 255. Other text, such as "300" or an
			// empty box, leaves the color and slider unchanged until a later key release parses.
			if (Byte.TryParse(this.mTextBoxA.Text, out alpha))
			{
				this.mColor.A = alpha;
				this.mSliderA.Value = alpha;
			}
		}

		private void TextBoxR_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			Byte value;
			if (Byte.TryParse(this.mTextBoxR.Text, out value))
			{
				this.mColor.R = value;
				this.mSliderR.Value = value;
			}
		}

		private void TextBoxG_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			Byte value;
			if (Byte.TryParse(this.mTextBoxG.Text, out value))
			{
				this.mColor.G = value;
				this.mSliderG.Value = value;
			}
		}

		private void TextBoxB_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			Byte value;
			if (Byte.TryParse(this.mTextBoxB.Text, out value))
			{
				this.mColor.B = value;
				this.mSliderB.Value = value;
			}
		}
	}
}
