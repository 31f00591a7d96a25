/// <summary>The moments a promo popup may show: back from the canvas, or leaving the app.</summary>
public enum PromoMoment
{
    BackToCanvas,
    AppClose
}
