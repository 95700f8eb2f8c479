/*
 * Owns the list of live aliens, spawning them at random and applying the additions and removals
 * that aliens request through events. update runs in a fixed order: maybe spawn one alien, drop
 * those queued for removal, update the rest, then add and update those queued by fire events.
 * Deferring changes this way keeps ListAliens unmodified while foreach walks it, since a change
 * during the walk would throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Velbevel;

namespace XNAsteroids
{
    public class Aliens
    {
        protected BasicEffect basicEffect;
        protected Model modelX; 
        protected GraphicsDevice device;
        protected Random rand;
        public Model enemy1Model; 
        public Model enemy2Model;
        public Model enemy3Model;
        public Model enemy4Model; 
        public Model enemy5Model;

        public ParticleEngine1 particleEngine=null;        
        private Blob3DPlayer player;
        private CubeClumps cubeClumps;
        public List<Alien> ListAliens = new List<Alien>();
        public List<Alien> ListNewAliens = new List<Alien>();
        public List<Alien> ListRemoveAliens = new List<Alien>();
        
        public Aliens(ref GraphicsDevice device, BasicEffect aBasicEffect, ref Model aModel, ref Random rand, ref ParticleEngine1 particleEngine, ref Blob3DPlayer aPlayer, ref CubeClumps aCubeClumps)
        {
            basicEffect = aBasicEffect;
            modelX = aModel;
            this.device = device;
            this.particleEngine = particleEngine;
            this.player = aPlayer;
            this.rand = rand;
            this.cubeClumps = aCubeClumps;
        }

        /// <summary>
        /// Each alien gets one final update before the whole list, and any missile it queued, is
        /// dropped.
        /// </summary>
        public void Reset() 
        { 
            foreach (Alien al in ListAliens) al.update(); 
            ListAliens.Clear(); 
            ListNewAliens.Clear();
        }

        public Alien NewAlien(Vector3 pos, int aAlienType)
        {
            // Every alien gets the shared random, device, effect, model, particle engine and
            // player. It is also subscribed to both events, pinned to Z 0 and given the clump set
            // and the five enemy models.
            Alien newAlien = new Alien(ref rand, ref device, ref basicEffect, ref modelX, ref particleEngine, ref player, aAlienType);
            newAlien.OnFire13 += new OnAlienEvt(al_OnFire13);
            newAlien.OnRemove += new OnAlienEvt(al_OnRemove);
            newAlien.pos = pos;
            newAlien.pos.Z = 0;
            newAlien.cubeClumps = cubeClumps;
            newAlien.enemy1Model = enemy1Model;
            newAlien.enemy2Model = enemy2Model;
            newAlien.enemy3Model = enemy3Model;
            newAlien.enemy4Model = enemy4Model;
            newAlien.enemy5Model = enemy5Model;
            return newAlien;
        }

        void al_OnRemove(Alien alien)
        {
            // The alien is queued rather than removed, because the event can fire inside the
            // update loop. It is still drawn this frame and leaves ListAliens at the start of the
            // next update.
            this.ListRemoveAliens.Add(alien);
        }

        void al_OnFire13(Alien alien)
        {
            // A firing alien spawns a type-13 alien at its own position. The new alien is queued
            // and joins ListAliens after the update loop.
            Alien newAlien = NewAlien(alien.pos, 13);
            this.ListNewAliens.Add(newAlien);
        }

        public void update() 
        {          
            Alien alien;
            // About one update in 150 spawns an alien of type 0 to 3 at a random position.
            if (rand.Next(150) < 1) { 
                alien = NewAlien(XNAUtils.RandomVector3Float(rand, -100, 100), rand.Next(4));
                ListAliens.Add(alien);
            }

            //remove dead alien
            foreach (Alien al in ListRemoveAliens)
            {
                ListAliens.Remove(al);
            }
            ListRemoveAliens.Clear();

            //update
            foreach (Alien al in ListAliens)
            {
                al.update();
            }

            //add new aliens
            foreach (Alien al in ListNewAliens)
            {
                ListAliens.Add(al);
                // Queued aliens get their first update in the same frame they join.
                al.update();
            }
            ListNewAliens.Clear();             
        }

        public void draw() 
        { 
            foreach (Alien alien in ListAliens) alien.draw(); 
        }

        public Alien Collide(Vector3 pos, float radius)
        {
            // Returns the first alien in list order that XNAUtils.CollideSQRT reports as touching
            // the given position and radius, or null if none does.
            Alien ret = null;
            foreach (Alien alien in ListAliens)
            {
                if (XNAUtils.CollideSQRT(alien.radius, alien.pos, radius, pos)) 
                { 
                    ret = alien;
                    break; 
                }
            }
            return ret;
        }
    }
}
