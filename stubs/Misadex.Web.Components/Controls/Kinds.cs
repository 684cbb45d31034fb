// Stand-in for Misadex's UI kit: the looks of buttons and markers.
namespace Misadex.Web.Components.Controls;

public enum ButtonKind { Secondary, Ghost, Link }

public enum MarkerShape { Rectangle, Square, Triangle }

public enum MarkerTone { Positive, Negative, Warning }
