using UnityEngine;

/// <summary>
/// The garage car seen on its own, opened from the garage's ViewCarButton (a tap or a drag). The
/// garage turns the garage camera's input on before it opens, so the player orbits and zooms the
/// car; back closes it and the garage comes back (its re-entry puts the camera in place again).
/// </summary>
public class ViewCar_Screen : Window
{
}
