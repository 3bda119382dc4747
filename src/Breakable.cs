/*
 * A fixed map obstacle with hit points. Damage lowers the hit points and picks a sprite from
 * damageLevels by the share of body left, and at zero or below it is removed from the map. Init
 * registers it with the map through DoInit and MarkBreakableOccupy, and the move overrides flip
 * that occupancy mark around a move.
 */
using UnityEngine;
using dDebug = UnityEngine.Debug;

public class Breakable : FieldEntity {
    [Range(100, 9000)]
    public int hp = 500;
    [Space(30)]

    public SpriteRenderer spriteRenderer;
    public Sprite[] damageLevels;
    /// <summary>
    /// Captured on the first Init, after UpdateSprite has run, and put back on every later Init.
    /// </summary>
    Sprite undamagedSprite;

    void OnDrawGizmos() {
        Gizmos.color = (hpLeft > 0f) ? Color.blue : Color.black;
        Gizmos.DrawWireCube(transform.position + new Vector3(0.5f, 0.5f), new Vector3(1f, 1f, 0f));
    }

    public void Init(int no) {
        relatedToMapRoot = true;
        Init(no, MapRoot.ToPos(transform));
    }

    public void InitToPos(Pos pos) {
        // Reuses the no already stored on this instance.
        Init(no, pos);
    }

    public void Init(int no, Pos pos) {
        this.no = no;
        this.pos = pos;
        DoInit(Entity.breakable, no, pos, hp, true);
        SetSpriteDepth(pos.y);
        map.MarkBreakableOccupy(this, false);
        UpdateSprite();
        if (!undamagedSprite) {
            undamagedSprite = spriteRenderer.sprite;
        } else {
            spriteRenderer.sprite = undamagedSprite;
        }
    }
    
    public override void Clear() {
        // Shows the last damage level, which UpdateSprite itself never selects.
        spriteRenderer.sprite = damageLevels[damageLevels.Length - 1];
    }
        
    public void MarkAsUnused() {
        base.Clear();
    }
    
    public override bool CanBeMoved() {
        return false;
    }
    
    public override void StartMoving() {
        map.MarkBreakableOccupy(this, true);
        base.StartMoving();
    }
    
    public override void EndMoving() {
        map.MarkBreakableOccupy(this, false);
        base.EndMoving();
    }
    
    void UpdateSprite() {
        int lastIndex = damageLevels.Length - 1;
        // With 4 levels, lastIndex is 3. hpLeft at or below body/3 shows level 2, at or below
        // 2·body/3 shows level 1, and otherwise level 0. With one level the loop does not run.
        for (int i = 1; i <= lastIndex; ++i) {
            if (hpLeft <= body * i / lastIndex) {
                spriteRenderer.sprite = damageLevels[lastIndex - i];
                break;
            }
        }
    }
    
    public void BreakDown() {
        map.RemoveBreakable(this);
        SetGraphics(true);
    }

    public void TakeDamage(float dps) {
        hpLeft -= dps;
        if (hpLeft <= 0f) {
            BreakDown();
        } else {
            UpdateSprite();
        }
    }
}
