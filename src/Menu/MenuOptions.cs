/*
 * Options menu with a single "Back" field; submitting while it is selected raises the Back event
 * for whoever subscribed.
 */
using Infinidrill;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Infinidrill.Menu
{
    class MenuOptions : MenuBase
    {
        public delegate void OptionHandler();
        public event OptionHandler Back;

        public MenuOptions(SpritesheetManager ssm, SoundBank soundBank) : base(ssm, soundBank)
        {
            
            MenuItems.Add(new MenuField(150, 150, 300, 28, "Back", ssm));

            // Every item shares the one spritesheet texture.
            foreach (MenuItem mi in MenuItems)
                mi.Texture = ssm.GetSpriteSheet();


            // Selecting the first item up front means Submit always has a selection to read.
            SetSelectedMenuItem(MenuItems[0]);
            Name = "Options";
        }

        public override string[] GetValues()
        {
            return null;
        }
           
        
        public override void Submit()
        {
            MenuItem menuItem = GetSelectedMenuItem();
            // Matches by title text, so changing the "Back" label in the constructor breaks this
            // check.
            if (menuItem.Title == "Back")
                Back();
               
        }
    }
}
