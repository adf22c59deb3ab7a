// Stand-in for Xamarin.Forms (the real library can't be had here): the Shapes namespace, which the code imports.
namespace Xamarin.Forms.Shapes;

// only imported by the code (YouTube.xaml.cs); no shape is drawn
public abstract class Shape : View { }
