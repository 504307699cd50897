namespace Content.Scritps
{
    /// <summary>
    /// Whether the render pass draws the webcam image behind the scene.
    /// </summary>
    public static class ARBackgroudPass
    {
        public static bool Enable;
    }
}
