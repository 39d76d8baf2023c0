/*
 * Turns a width into a negative margin on one side, which the converter parameter selects, for
 * one-way bindings only.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;


namespace BelreVia.Metro.Converters
{
	public class PanelMarginConverter : IValueConverter
	{
		#region IValueConverter Members
		/// <summary>
		/// For example, 200 with "-X" gives a right margin of -200, and 200 with "Y" gives a top
		/// margin of -200. A width of zero or less, or any other parameter, yields a zero margin.
		/// </summary>
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			var inWidth = ( double )value;
			var param = parameter.ToString();
			if ( inWidth > 0 )
			{
				switch ( param )
				{
					case "-X":
						return new Thickness( 0, 0, ( inWidth ) * -1, 0 );
					case "X":
						return new Thickness( ( inWidth ) * -1, 0, 0, 0 );
					case "-Y":
						return new Thickness( 0, 0, 0, ( inWidth ) * -1 );
					case "Y":
						return new Thickness( 0, ( inWidth ) * -1, 0, 0 );
				}
			}
			return new Thickness( 0, 0, 0, 0 );

		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
