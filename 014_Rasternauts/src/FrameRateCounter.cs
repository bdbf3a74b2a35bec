/*
 * Counts draw calls per second of game time and shows the count as a shadowed FPS label at a fixed
 * position, using its own content manager, sprite batch and font.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public partial class FrameRateCounter : DrawableGameComponent
{
    ContentManager content;
    SpriteBatch spriteBatch;
    SpriteFont spriteFont;
    Matrix _SpriteProjection;

    int frameRate;
    int frameCounter;
    string _FrameDisplay = "0";

    TimeSpan elapsedTime = TimeSpan.Zero;

    Vector2 Position;

    public FrameRateCounter(Game game, int order, Vector2 position) : base(game)
    {
        content = new ContentManager(game.Services);
        UpdateOrder = DrawOrder = order;
        this.Position = position;
    }

    protected override void LoadContent()
    {
        _SpriteProjection = Matrix.CreateScale(1.0f, 1.0f, 1.0f);
        spriteBatch = new SpriteBatch(GraphicsDevice);
        spriteFont = content.Load<SpriteFont>("Content/Skin/Fonts/FPS");

        base.LoadContent();
    }

    protected override void UnloadContent()
    {
        content.Unload();

        base.UnloadContent();
    }

    public override void Update(GameTime gameTime)
    {
        elapsedTime += gameTime.ElapsedGameTime;

        // Once more than a second has built up, the draw count becomes the rate. Subtracting one
        // second carries any leftover time into the next second, and the label is rebuilt only
        // when the rate changes.
        if (elapsedTime > TimeSpan.FromSeconds(1))
        {
            elapsedTime -= TimeSpan.FromSeconds(1);

            if (frameRate != frameCounter)
            {
                frameRate = frameCounter;
                _FrameDisplay = string.Format("{0} FPS", frameRate);
            }

            frameCounter = 0;
        }
    }

    public override void Draw(GameTime gameTime)
    {
        // Counting here rather than in Update measures frames that were actually drawn.
        frameCounter++;

        // NOTE: This is explicit to ensure the framerate is always legible.
        spriteBatch.Begin(SpriteSortMode.Immediate,
                          BlendState.AlphaBlend,
                          SamplerState.LinearClamp,
                          DepthStencilState.Default,
                          RasterizerState.CullCounterClockwise,
                          null,
                          _SpriteProjection);

        // A black copy one pixel down and to the right sits under the white text as a shadow.
        spriteBatch.DrawString(spriteFont, _FrameDisplay, Position + Vector2.One, Color.Black);
        spriteBatch.DrawString(spriteFont, _FrameDisplay, Position, Color.White);
        spriteBatch.End();
    }
}
