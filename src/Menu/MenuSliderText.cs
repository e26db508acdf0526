namespace Infinidrill.Menu
{
    /// <summary>
    /// One of a list of options, stepped by MenuBase's Left and Right keys; past either end it
    /// wraps to the other. Value holds the option shown, the first to begin with.
    /// </summary>
    class MenuSliderText : MenuItem
    {
        string[] options;
        int index;

        public MenuSliderText(int x, int y, int width, int height, string title, SpritesheetManager ssm, params string[] options)
            : base(x, y, width, height, title, ssm)
        {
            this.options = options;
            Value = options[0];
        }

        public void NextOption()
        {
            index = (index + 1) % options.Length;
            Value = options[index];
        }

        public void PreviousOption()
        {
            index = (index + options.Length - 1) % options.Length;
            Value = options[index];
        }
    }
}
