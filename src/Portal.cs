/*
 * Loads the next scene in build order when a collider with the player tag enters its trigger while
 * isActive is set. At Start it builds a default particle effect if none is assigned, then plays or
 * stops the effect to match isActive. A flag raised on the first accepted entry blocks further
 * loads from the same portal.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Portal : MonoBehaviour
{
    [Header("Portal Settings")]
    public bool isActive = true; // 포탈 활성화 상태
    
    [Header("Player Detection")]
    public string playerTag = "Player"; // 플레이어 태그

    [Header("Particle Effects")]
    public ParticleSystem portalParticles; // 포탈 파티클 효과
    private bool isTransitioning = false; // 중복 전환 방지

    void Start()
    {
        // 파티클 시스템이 없다면 자동으로 생성
        if (portalParticles == null)
        {
            CreatePortalParticles();
        }
        
        // 초기 상태 설정
        UpdateParticleSystem();
    }

    // 포탈 파티클 시스템 자동 생성
    void CreatePortalParticles()
    {
        // 파티클 시스템 오브젝트 생성
        GameObject particleObj = new GameObject("Portal Particles");
        // Parented at the portal's origin, so the effect follows the portal.
        particleObj.transform.SetParent(transform);
        particleObj.transform.localPosition = Vector3.zero;
        
        // 파티클 시스템 컴포넌트 추가
        portalParticles = particleObj.AddComponent<ParticleSystem>();
        
        // 파티클 시스템 설정
        var main = portalParticles.main;
        // A lifetime of 2 with 25 emitted per second keeps about 50 particles alive, which matches
        // the cap of 50.
        main.startLifetime = 2f;
        main.startSpeed = 1f;
        main.startSize = 0.1f;
        main.startColor = Color.white;
        main.maxParticles = 50;
        // Local simulation keeps live particles attached to the portal if it moves.
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        
        // 배출 설정
        var emission = portalParticles.emission;
        emission.rateOverTime = 25f;
        
        // 형태 설정 (원형)
        var shape = portalParticles.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 0.5f;
        
        // 속도 모듈
        var velocityOverLifetime = portalParticles.velocityOverLifetime;
        velocityOverLifetime.enabled = true;
        velocityOverLifetime.space = ParticleSystemSimulationSpace.Local;
        // Positive radial speed pushes particles outward from the circle's centre.
        velocityOverLifetime.radial = new ParticleSystem.MinMaxCurve(0.5f);
        
        // 크기 변화
        var sizeOverLifetime = portalParticles.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        AnimationCurve curve = new AnimationCurve();
        curve.AddKey(0f, 0.5f);
        curve.AddKey(1f, 0f);
        // The curve runs from 0.5 to 0 with a multiplier of 1, so each particle starts at half of
        // startSize, 0.05, and shrinks to nothing.
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, curve);
        
        // 색상 변화
        var colorOverLifetime = portalParticles.colorOverLifetime;
        colorOverLifetime.enabled = true;
        Gradient gradient = new Gradient();
        // Colour moves from white to cyan while alpha fades from opaque to transparent over each
        // particle's life.
        gradient.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(Color.white, 0f), 
                new GradientColorKey(Color.cyan, 1f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(1f, 0f), 
                new GradientAlphaKey(0f, 1f) 
            }
        );
        colorOverLifetime.color = gradient;
    }

    // 파티클 시스템 상태 업데이트
    void UpdateParticleSystem()
    {
        if (portalParticles == null) return;
        
        if (isActive)
        {
            if (!portalParticles.isPlaying)
                portalParticles.Play();
        }
        else
        {
            if (portalParticles.isPlaying)
                portalParticles.Stop();
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!isActive || isTransitioning) return;
        
        if (other.CompareTag(playerTag))
        {
            isTransitioning = true;
            
            // 다음 씬으로 이동
            int nextSceneIndex = SceneManager.GetActiveScene().buildIndex + 1;
            // On the last scene in build settings nothing loads, yet isTransitioning stays set, so
            // this portal ignores every later entry.
            if (nextSceneIndex < SceneManager.sceneCountInBuildSettings)
            {
                SceneManager.LoadScene(nextSceneIndex);
            }
        }
    }
}
