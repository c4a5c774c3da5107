// Stand-in for the start scene's camp part (main camera with its post-processing, fire pit, camera markers,
// ground, player prefab) and for the post-processing stack's components the camera carries.
using System;
using UnityEngine;
using UnityEngine.PostProcessing;

internal static partial class StartScene
{
    static partial void BuildCamp(FejdStartup menu)
    {
        // The camp: a fire pit on flat ground, the preview point beside it.
        GameObject ground = new GameObject("Ground");
        ground.layer = LayerMask.NameToLayerInternal("terrain");
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, -0.5f, 0f);
        box.size = new Vector3(200f, 1f, 200f);

        GameObject pit = new GameObject("fire_pit");
        pit.transform.position = new Vector3(0f, 0f, 0f);
        GameObject flames = new GameObject("fire", typeof(ParticleSystem));
        flames.transform.SetParent(pit.transform, false);
        flames.transform.localPosition = new Vector3(0f, 0.3f, 0f);

        menu.m_characterPreviewPoint = Point("CharacterPreviewPoint", new Vector3(1.2f, 0f, -1.2f), new Vector3(1.2f, 0f, -4f));
        menu.m_cameraMarkerMain = Point("CameraMainMenu", new Vector3(-3f, 2.5f, -9f), new Vector3(0f, 1f, 0f));
        menu.m_cameraMarkerCharacter = Point("CameraCharacter", new Vector3(1.2f, 1.6f, -4f), new Vector3(1.2f, 1f, -1.2f));
        menu.m_cameraMarkerStartGame = Point("CameraStartGame", new Vector3(0f, 3f, -7f), new Vector3(0f, 0.5f, 0f));

        // The main camera, with the profile's motion blur and depth of field on.
        GameObject camGo = new GameObject("Main Camera", typeof(Camera), typeof(DepthOfField), typeof(PostProcessingBehaviour));
        // Marks the main camera with a flag; in Unity, Camera.main is the first enabled camera
        // tagged "MainCamera".
        camGo.GetComponent<Camera>().isMain = true;
        camGo.transform.SetPositionAndRotation(menu.m_cameraMarkerMain.position, menu.m_cameraMarkerMain.rotation);
        PostProcessingProfile profile = new PostProcessingProfile { name = "MenuProfile" };
        profile.motionBlur.enabled = true;
        profile.depthOfField.enabled = true;
        camGo.GetComponent<PostProcessingBehaviour>().profile = profile;

        // The player prefab: an asset, kept under an inactive holder so that only its copies run.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject player = new GameObject("Player", typeof(ZNetView), typeof(Player), typeof(Animator), typeof(Rigidbody),
            typeof(BoxCollider), typeof(FootStep));
        player.layer = LayerMask.NameToLayerInternal("character");
        player.transform.SetParent(prefabs.transform, false);
        BoxCollider body = player.GetComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.9f, 0f);
        body.size = new Vector3(0.6f, 1.8f, 0.6f);
        Animator anim = player.GetComponent<Animator>();
        anim.isHuman = true;
        anim.AddState("Movement");
        anim.AddState("Emote_sit");
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(player.transform, false);
        GameObject head = new GameObject("Head");
        head.transform.SetParent(visual.transform, false);
        head.transform.localPosition = new Vector3(0f, 1.7f, 0f);
        menu.m_playerPrefab = player;
    }

    // A marker at a position, looking at a point.
    static Transform Point(string name, Vector3 position, Vector3 lookAt)
    {
        Transform t = new GameObject(name).transform;
        t.SetPositionAndRotation(position, Quaternion.LookRotation(lookAt - position, Vector3.up));
        return t;
    }
}

namespace UnityEngine.PostProcessing
{
    internal sealed class DepthOfField : Behaviour
    {
    }

    internal sealed class PostProcessingBehaviour : Behaviour
    {
        public PostProcessingProfile profile;

        internal override string Describe() =>
            profile == null ? "profile=none" : "profile=" + profile.name + " motionBlur=" + On(profile.motionBlur.enabled)
                + " depthOfField=" + On(profile.depthOfField.enabled);

        static string On(bool b) => b ? "on" : "off";
    }

    internal sealed class PostProcessingProfile : ScriptableObject
    {
        public MotionBlurModel motionBlur = new MotionBlurModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    }

    [Serializable]
    internal sealed class MotionBlurModel
    {
        public bool enabled { get; set; }
    }

    [Serializable]
    internal sealed class DepthOfFieldModel
    {
        public bool enabled { get; set; }
    }
}
