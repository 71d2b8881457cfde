using Dravoto.SelteNor.Droid.Renderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Dravoto.SelteNor.Controls.LiveCamera2Preview), typeof(LiveCamera2PreviewRenderer))]
