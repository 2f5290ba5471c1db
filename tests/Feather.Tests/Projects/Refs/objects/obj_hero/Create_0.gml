hp = MAX_HP;
self.z = count_up(2);
global.level = E.b;
sprite_index = spr_hero;
