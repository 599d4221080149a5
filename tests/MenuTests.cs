/*
 * Checks the menu scene: stored defaults and mutes on start, the settings popup, save slot
 * previews and exiting, all driven through Play's text commands and read back from DataStorage,
 * SoundManager and the shown components.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Play
{
    static SoundManager Sound => SoundManager.instance;

    [Fact]
    public void FirstStartStoresDefaultsAndPlaysMenuMusicAndALaterStartKeepsTheStoredMutes()
    {
        // The first start stores the defaults in lowercase, while the toggles later store "True"
        // or "False".
        Assert.Equal(new[] { "true", "true", "true", "0" }, new[] { "Music", "Sound", "ShowGrid", "max_score" }.Select(DataStorage.get));
        Assert.False(Sound.musicSource.mute || Sound.efxSource.mute);
        Assert.Equal(("menu music", true), (Sound.musicSource.clip.name, Sound.musicSource.isPlaying));

        DataStorage.put("Music", "False");
        // Starting the host again over the same data folder keeps the stored values instead of
        // rewriting the defaults.
        Host.Start(data, port);
        Assert.Equal(("False", "true"), (DataStorage.get("Music"), DataStorage.get("Sound")));
        Assert.True(Sound.musicSource.mute);
        Assert.False(Sound.efxSource.mute);
    }

    [Fact]
    public void SettingsShowTheStoredValuesAndCloseStoresTheTogglesAndMutes()
    {
        DataStorage.put("Sound", "False");
        Do("send Menu OpenSetting");
        Assert.Equal("PopuEnable", Get<Animator>("Setting").state);
        Assert.Equal((true, false, true), (Get<Image>("SoundOff").enabled, Get<Image>("MusicOff").enabled, Get<Image>("GridOn").enabled));

        // Each click flips one stored toggle: Sound goes from False to True, Music and ShowGrid
        // from true to False.
        Do("click SoundOffButton", "click MusicOffButton", "click GridOnButton", "send Menu CloseSetting");
        Assert.Equal(("True", "False", "False"), (DataStorage.get("Sound"), DataStorage.get("Music"), DataStorage.get("ShowGrid")));
        Assert.Equal((true, false), (Sound.musicSource.mute, Sound.efxSource.mute));
        Assert.False(Open("Setting"));
    }

    [Fact]
    public void ShowPrintsTheMarksThatAreOnTheMusicTheMutesAndTheGrid()
    {
        Assert.Contains("SoundOff shows a picture", Printed("send Menu OpenSetting", "click SoundOffButton", "show"));
        Assert.Contains("music: menu music, effects muted", Printed("send Menu CloseSetting", "show"));
        Assert.Contains("grid: none", Printed("send Menu Save1", "key escape", "click GridOnButton", "send Game Continues", "show"));
    }

    [Fact]
    public void SaveSlotsShowTheirPreviewAndOpenANewOrTheSavedBoard()
    {
        Do("send Menu Save1", "key escape", "wait 0.1", "send Game OpenMainMenu", "send Menu OpenMap");
        Assert.Equal("Menu", Engine.sceneName);
        Assert.Equal("MainMenuSave", Get<Animator>("SelectedGame").state);
        Assert.Equal((480, 496f), (Get<Image>("Preview1").sprite.texture.width, Get<Image>("Preview1").sprite.rect.height));
        Assert.Null(Get<Image>("Preview2").sprite);
        // A 240 by 400 PNG becomes slot 2's screenshot, so Preview2 gets a sprite on the next
        // OpenMap.
        File.WriteAllBytes(Path.Combine(data, "Save1.png"), new Texture2D(240, 400, TextureFormat.RGB24, false).EncodeToPNG());
        DataStorage.put("HasSave1", "Yes");
        Do("send Menu OpenMap");
        Assert.Equal((400, "Yes"), (Get<Image>("Preview2").sprite.texture.height, DataStorage.get("HasSave0")));
        Do("send Menu CloseMap");
        Assert.Equal("MainMenuPlay", Get<Animator>("SelectedGame").state);

        // Save3 opens slot index 2 and stores "2" under Save, so PlayGame later reopens that saved
        // slot.
        Do("send Menu Save3");
        Assert.Equal(("Game", "2"), (Engine.sceneName, DataStorage.get("Save")));
        Do("send Game OpenMainMenu", "send Menu PlayGame");
        Assert.Equal("Yes", DataStorage.get("HasSave2"));
        Assert.Equal("Game", Engine.sceneName);
    }

    [Fact]
    public void ExitAsksFirstAndYesQuits()
    {
        Do("send Menu onClickExit");
        Assert.True(Open("ExitPanel"));
        Do("send Menu NoExit");
        Assert.False(Open("ExitPanel"));
        Do("send Menu onClickExit", "send Menu YesExit");
        Assert.True(Engine.quit);
        // After a quit the host accepts no more commands.
        Assert.False(Host.Execute("show"));
    }
}
