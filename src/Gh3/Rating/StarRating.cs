namespace Altalor.Gh3.Rating;

public static class StarRating
{
    // A rating's stars as text, one glyph a star.
    public static string Display(int stars) => new('★', stars);
}
