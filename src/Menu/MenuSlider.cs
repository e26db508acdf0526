namespace Infinidrill.Menu
{
    /// <summary>
    /// A whole number between min and max that MenuBase's Left and Right keys step by one; Value
    /// holds it as text.
    /// </summary>
    class MenuSlider : MenuItem
    {
        int min;
        int max;
        int number;

        public MenuSlider(int x, int y, int width, int height, string title, SpritesheetManager ssm, int min, int max, int value)
            : base(x, y, width, height, title, ssm)
        {
            this.min = min;
            this.max = max;
            SetNumber(value);
        }

        public void Increase()
        {
            SetNumber(number + 1);
        }

        public void Decrease()
        {
            SetNumber(number - 1);
        }

        /// <summary>
        /// Clamps to the bounds, so stepping past an end leaves the number there.
        /// </summary>
        private void SetNumber(int value)
        {
            number = System.Math.Max(min, System.Math.Min(max, value));
            Value = number.ToString();
        }
    }
}
