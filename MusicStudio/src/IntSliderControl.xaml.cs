/*
 * Binds a slider to one numeric property of a codec object through reflection, so the user can
 * pick only from a fixed list of allowed values. The slider position is an index into that list.
 * Moving the slider writes the chosen value to the property. Change notifications from the codec
 * read the value back, move the slider, and refresh the text and the quality presets. The notified
 * flag blocks the write-back while the slider is moved from code, so a value coming from the codec
 * is not echoed back into it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Interfaces;

namespace MusicStudio
{
	public partial class IntSliderControl : ICodecControl
	{
		private object codec;
		private int[] values;
		private string[] mapping;
		private string appendix = "";
		private QualityControl qualityControl;

		private PropertyInfo propertyInfo;
		private string propertyName = "";
		private bool notified = false;

		public IntSliderControl(string valueName, object codecObject, string propertyName, int[] values, string appendix, QualityControl qualityControl)
			: base()
		{
			InitializeComponent();
			this.appendix = appendix;
			init(valueName, codecObject, propertyName, values, qualityControl);
		}

		public IntSliderControl(string valueName, object codecObject, string propertyName, int[] values, string[] mapping, string appendix, QualityControl qualityControl)
			: base()
		{
			InitializeComponent();
			this.appendix = appendix;
			this.mapping = mapping;
			init(valueName, codecObject, propertyName, values, qualityControl);
		}

		private void init(string valueName, object codecObject, string propertyName, int[] values, QualityControl qualityControl)
		{
			this.values = values;
			this.codec = codecObject;
			this.qualityControl = qualityControl;
			this.propertyName = propertyName;

			// The slider runs over indices 0 to Length-1. For example, values {64,128,192} give a
			// maximum of 2.
			this.SliderCtrl.Maximum = values.Length - 1;
			this.ValueName.Content = valueName;

			// The property is checked up front for existence and for read and write access, so the
			// reflection calls made later can rely on it.
			propertyInfo = codecObject.GetType().GetProperty(propertyName);

			if (propertyInfo == null)
			{
				throw new Exception(string.Format("PropertyInfo for {0} not found", propertyName));
			}
			if (!propertyInfo.CanWrite)
			{
				throw new Exception(string.Format("Can not write to PropertyInfo {0}", propertyName));
			}
			if (!propertyInfo.CanRead)
			{
				throw new Exception(string.Format("Can not read from PropertyInfo {0}", propertyName));
			}

			// Only a codec that raises PropertyChanged gets an initial read and later updates.
			// With any other codec, the slider stays at its default position until the user moves
			// it.
			if (codec is INotifyPropertyChanged)
			{
				(codec as INotifyPropertyChanged).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(IntSliderControl_PropertyChanged);
				readValues();
			}
		}

		private void readValues()
		{
			int currentValue = 0;
			// Double properties are truncated to int before the lookup. A value of 0.7 becomes 0,
			// so it matches only a list entry of 0.
			if (propertyInfo.PropertyType == typeof(double))
			{
				currentValue = (int)(double)(propertyInfo.GetValue(codec, null));
			}
			if (propertyInfo.PropertyType == typeof(int))
			{
				currentValue = (int)(propertyInfo.GetValue(codec, null));
			}
			// A value not in the list gives index −1, and its number is then shown in place of a mapping.
			int idx = Array.IndexOf(values, currentValue);
			// The flag is raised around the slider update so that SliderCtrl_ValueChanged does not
			// write the value back to the codec.
			notified = true;
			SliderCtrl.Value = idx;
			notified = false;
			if (mapping == null || idx < 0)
			{
				ValueTextCtrl.Content = currentValue.ToString() + appendix;
			}
			else
			{
				ValueTextCtrl.Content = mapping[idx] + appendix;
			}
			// After each value read from the codec, the quality control re-checks which preset the
			// codec now matches.
			if (qualityControl != null)
			{
				qualityControl.Update();
			}
		}

		void IntSliderControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Changes to other properties of the codec are ignored.
			if (e.PropertyName == this.propertyName)
			{
				readValues();
			}
		}

		private void SliderCtrl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider position is cast to an index into values. For example, position 2 with
			// {64,128,192} selects 192.
			int value = values[(int)SliderCtrl.Value];

			if (!notified)
			{
				propertyInfo.SetValue(codec, value, null);
			}

		}

		public string DisplayName
		{
			get
			{
				return "";
			}
		}
	}
}
