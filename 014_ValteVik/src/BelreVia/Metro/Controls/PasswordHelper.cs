/*
 * Lets a PasswordBox's text take part in data binding through an attached Password property that
 * binds two-way by default. Changes flow both ways: a bound value is written into the box, and
 * typing in the box is copied back into the attached property. The private IsUpdating flag marks
 * the typing direction, so the change callback does not write the same text back into the box
 * while it is being edited.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelreVia.Metro.Controls
{

	public static class PasswordHelper
	{
		public static readonly DependencyProperty PasswordProperty =
			DependencyProperty.RegisterAttached( "Password", typeof( string ), typeof( PasswordHelper ), new FrameworkPropertyMetadata( string.Empty, OnPasswordPropertyChanged ) { BindsTwoWayByDefault = true } );

		private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached( "IsUpdating", typeof( bool ), typeof( PasswordHelper ) );


		public static string GetPassword( DependencyObject dp )
		{
			return ( string )dp.GetValue( PasswordProperty );
		}

		public static void SetPassword( DependencyObject dp, string value )
		{
			dp.SetValue( PasswordProperty, value );
		}

		private static bool GetIsUpdating( DependencyObject dp )
		{
			return ( bool )dp.GetValue( IsUpdatingProperty );
		}

		private static void SetIsUpdating( DependencyObject dp, bool value )
		{
			dp.SetValue( IsUpdatingProperty, value );
		}


		private static void OnPasswordPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			var passwordBox = ( PasswordBox )sender;

			//Disconnect the handler while we're updating.
			passwordBox.PasswordChanged -= PasswordChanged;

			if ( !GetIsUpdating( passwordBox ) )
			{
				passwordBox.Password = ( string )e.NewValue;
			}
			//Now, reconnect handler.
			passwordBox.PasswordChanged += PasswordChanged;
		}

		private static void PasswordChanged( object sender, RoutedEventArgs e )
		{
			var passwordBox = ( PasswordBox )sender;
			// IsUpdating is true only while SetPassword runs, and SetPassword runs
			// OnPasswordPropertyChanged synchronously; that callback then skips assigning Password
			// to the box.
			SetIsUpdating( passwordBox, true );
			SetPassword( passwordBox, passwordBox.Password );
			SetIsUpdating( passwordBox, false );
		}
	}
}
